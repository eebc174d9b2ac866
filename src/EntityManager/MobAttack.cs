/*
 * Describes one configurable mob attack. Its action events fire in time order from a coroutine on
 * the owning controller, and it then stays Attacking until its total time has passed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EntityManager
{
	[System.Serializable]
	public class MobAttack
	{
		public string name;
		public string animationName;
		public List<MobActionEvent> actionEvents = new List<MobActionEvent>();
		public float time;
		public HitBox hitbox;
		public int minDamage;
		public int maxDamage;
		public DamageType damageType;
		public HitPower hitpower;

		EntityController controller;
		[HideInInspector]
		public Entity entity;

		public bool Attacking
		{
			get;
			private set;
		}

		public void Init(EntityController controller, Entity entity)
		{
			this.entity = entity;
			this.controller = controller;

			actionEvents = actionEvents.OrderBy(a => a.time).ToList();
		}

		public void Attack()
		{
			Attacking = true;
			controller.StartCoroutine(DoAttack());
		}

		public void StopAttack()
		{
			if (hitbox)
			{
				hitbox.Deactivate();
			}

			Attacking = false;
		}

		IEnumerator DoAttack()
		{
			float timer = 0;
			int index = 0;

			// Several events whose time has passed fire in the same frame, and the timer advances
			// only while the next event is still due. With events at 0 and 0.2 and a time of 0.5,
			// the first fires at once, the second near 0.2s, and the attack ends near 0.5s.
			while (index < actionEvents.Count)
			{
				if (actionEvents[index].time <= timer)
				{
					actionEvents[index].DoAction(minDamage, maxDamage, damageType, entity, hitpower, hitbox);
					index++;
				}
				else
				{
					timer += Time.deltaTime;
					yield return null;
				}
			}

			while (timer < time)
			{
				timer += Time.deltaTime;
				yield return null;
			}

			Attacking = false;
		}
	}
}
