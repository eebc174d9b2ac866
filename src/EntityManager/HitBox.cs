/*
 * Applies damage on trigger contact. Activate stores a DamageInfo and enables the collider cached
 * in Start. Each entering collider that passes the HitType filter is checked for a HurtBox in its
 * parents, which receives the damage with a knockback direction reduced to signs.
 */
using UnityEngine;

namespace EntityManager
{
	public class HitBox : MonoBehaviour
	{
		public HitType hitType;
		public bool deactivateOnHit;

		Collider2D col;

		DamageInfo damageInfo;

		HitEventArgs hitEventArgs;
		public event System.EventHandler<HitEventArgs> Hit;

		void Start()
		{
			col = GetComponent<Collider2D>();
			hitEventArgs = new HitEventArgs(null);
		}

		public void Activate(DamageInfo info)
		{
			damageInfo = info;
			col.enabled = true;
		}

		public void Deactivate()
		{
			col.enabled = false;
		}

		void OnHit(Collider2D collider)
		{
			if (Hit != null)
			{
				hitEventArgs.UpdateArgs(collider);
				Hit(this, hitEventArgs);
			}
		}

		void OnTriggerEnter2D(Collider2D collider)
		{
			switch (hitType)
			{
				case HitType.Both:
					// Both skips the tag check, so any collider with a HurtBox in its parents is
					// hit.
					DoHit(collider.GetComponentInParent<HurtBox>(), collider);
					break;
				case HitType.Mob:
					if (collider.CompareTag("Mob"))
					{
						DoHit(collider.GetComponentInParent<HurtBox>(), collider);
					}
					break;
				case HitType.Player:
					if (collider.CompareTag("isPlayer"))
					{
						DoHit(collider.GetComponentInParent<HurtBox>(), collider);
					}
					break;
			}
		}

		private void DoHit(HurtBox hurtbox, Collider2D collider)
		{
			if (hurtbox)
			{
				damageInfo = DamageInfoFactory.Create(damageInfo);

				if (hurtbox.spawnBlood)
				{
					// Blood spawns at the point on the hitbox bounds nearest the target's centre,
					// then pulled onto the target's bounds.
					Vector3 bloodPoint = col.bounds.ClosestPoint(collider.transform.position);
					bloodPoint = collider.bounds.ClosestPoint(bloodPoint);
					Instantiate(GameManager.Instance.bloodPrefab, bloodPoint, Quaternion.identity);
				}

				Vector2 direction = hurtbox.entity.TargetablePosition - damageInfo.Entity.TargetablePosition;

				// Each axis collapses to its sign. With the attacker at (1,0) and the target at
				// (3,-0.5) the result is (1,-1); an equal coordinate stays 0.
				if (direction.x != 0)
					direction.x = direction.x < 0 ? -1 : 1;

				if (direction.y != 0)
					direction.y = direction.y < 0 ? -1 : 1;
				
				damageInfo.Direction = direction;
				hurtbox.Hit(damageInfo);
			}

			// Deactivation and the Hit event happen even when no HurtBox was found.
			if (deactivateOnHit)
			{
				Deactivate();
			}

			OnHit(collider);
		}
	}
}
