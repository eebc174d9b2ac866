/*
 * Defines one step in a mob's action sequence. DoAction switches on the event type to arm or
 * disarm a hitbox, spawn a prefab, trigger a block destructor, run a custom action, or play a
 * sound.
 */
using UnityEngine;
using EntityManager;

[System.Serializable]
public class MobActionEvent
{
	public float time;
	public ActionEventType type;
	public GameObject prefab;
	public CustomActionEvent customAction;
	public BlockDestructor blockDestructor;
	public SFX sound;
	public Transform soundParent;
	[HideInInspector]
	public Transform spawnPosition;

	public void DoAction(int minDamage, int maxDamage, DamageType damageType, Entity entity, HitPower hitpower, HitBox hitbox)
	{
		switch (type)
		{
			case ActionEventType.ActivateHitbox:
				// Only this case passes the sound into the damage info.
				hitbox.Activate(DamageInfoFactory.Create(minDamage, maxDamage, damageType, entity, hitpower, sound));
				break;
			case ActionEventType.DeactivateHitbox:
				hitbox.Deactivate();
				break;
			case ActionEventType.SpawnPrefab:
				GameObject o = Object.Instantiate(prefab, spawnPosition.position, Quaternion.identity);
				// When the entity is not facing +1, the spawned object is turned 180° on X and Z,
				// which mirrors it horizontally.
				if (entity.LastFacedDirection != 1)
				{
					o.transform.eulerAngles = new Vector3(180, 0, 180);
				}
				break;
			case ActionEventType.ActivateBlockDestructor:
				// The argument is true when the entity faces left, or faces right when
				// invertedDirection is set.
				blockDestructor.Activate(entity.invertedDirection ? entity.LastFacedDirection > 0 : entity.LastFacedDirection < 0);
				break;
			case ActionEventType.CustomAction:
				customAction.CustomAction(minDamage, maxDamage, entity, hitpower);
				break;
			case ActionEventType.PlaySound:
				AudioManager.Instance.Spawn(sound, soundParent).Play();
				break;
		}
	}
}
