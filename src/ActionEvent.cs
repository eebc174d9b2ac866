/*
 * A timed step of an action set up in the inspector. Once Init has given it the hands and the
 * entity, DoAction runs one effect picked by type: it arms or disarms a hit box with the weapon's
 * damage, spends stamina or plays a sound. Other types do nothing here.
 */
using System;
using UnityEngine;
using EntityManager;

[Serializable]
public class ActionEvent {

	public float			time;
	public ActionEventType	type;
	[Tooltip("Index of the hit box in the hands.")]
	public int				hitbox;
	public HitPower			hitPower;
	[Tooltip("Stamina spent by a SpendStamina event.")]
	public int				stamina;
	[Tooltip("Sound of the hit for ActivateHitbox, sound played for PlaySound.")]
	public SFX				sound;

	/// <summary>
	/// These are not serialized, so they stay null until Init sets them, and DoAction needs them.
	/// </summary>
	[NonSerialized] Hands hands;
	[NonSerialized] Entity entity;

	public void Init(Hands hands, Entity entity) {
		this.hands = hands;
		this.entity = entity;
	}

	public void DoAction(bool isMainHand) {
		switch(type) {
		case ActionEventType.ActivateHitbox:
			// isMainHand chooses which hand's stack supplies the weapon, while the hit box index
			// is the same for either hand.
			ItemStack stack = isMainHand ? hands.MainHand : hands.SecondaryHand;
			// An empty hand or an item that is not a Weapon arms nothing.
			if(stack && stack.Item is Weapon) {
				Weapon weapon = (Weapon)stack.Item;
				hands.hitboxes[hitbox].Activate(DamageInfoFactory.Create(weapon.minDamage, weapon.maxDamage, DamageType.Physical, entity, hitPower, sound));
			}
			break;
		case ActionEventType.DeactivateHitbox:
			hands.hitboxes[hitbox].Deactivate();
			break;
		case ActionEventType.SpendStamina:
			entity.EntityInfo.SpendStamina(stamina);
			break;
		case ActionEventType.PlaySound:
			AudioManager.Instance.Spawn(sound, entity.transform).Play();
			break;
		}
	}
}
