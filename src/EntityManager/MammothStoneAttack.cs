/*
 * Spawns a stone projectile in the stone slot and aims it at the AI's current target, carrying
 * physical damage from the given range and hit power.
 */
using UnityEngine;

namespace EntityManager
{
	public class MammothStoneAttack : CustomActionEvent
	{
		public GameObject stonePrefab;
		public Transform stoneSlot;
		public MammothAI ai;

		public override void CustomAction(int minDamage, int maxDamage, Entity entity, HitPower hitpower)
		{
			GameObject go = Instantiate(stonePrefab);

			go.transform.SetParent(stoneSlot);
			go.transform.localPosition = Vector3.zero;

			ThrowProjectile throwProjectile = go.GetComponent<ThrowProjectile>();
			throwProjectile.target = ai.Target;
			throwProjectile.damageInfo = DamageInfoFactory.Create(minDamage, maxDamage, DamageType.Physical, entity, hitpower, null);
		}
	}
}
