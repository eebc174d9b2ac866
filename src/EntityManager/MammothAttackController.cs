/*
 * Runs the mammoth's attacks. The AI picks an attack by name, Action starts the matching
 * MobAttack, and control is held while that attack reports Attacking. Attack coroutines run on
 * this controller, so damage, death or loss of control stops them all and deactivates each
 * attack's hitbox.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
	public class MammothAttackController : EntityController, ICustomController
	{
		public MammothAI mammothAI;

		public List<MobAttack> attacks = new List<MobAttack>();

		MobAttack currentMobAttack;

		public MobAttack CurrentMobAttack
		{
			get
			{
				return currentMobAttack;
			}
		}

		public override EntityController Init(Entity entity)
		{
			entity.Damaged += Damaged;
			entity.Death += Damaged;

			for (int i = 0; i < attacks.Count; i++)
			{
				attacks[i].Init(this, entity);
			}

			return base.Init(entity);
		}

		public bool WantsAction
		{
			get
			{
				// A new attack is requested only when none is running and the AI has chosen one.
				if (currentMobAttack == null || !currentMobAttack.Attacking)
				{
					if (mammothAI.currentAttack != null)
					{
						return true;
					}
				}

				return false;
			}
		}

		public void Action()
		{
			for (int i = 0; i < attacks.Count; i++)
			{
				// Attacks are matched by their name field, and if no entry matches, nothing
				// starts.
				if (mammothAI.currentAttack == attacks[i].name)
				{
					currentMobAttack = attacks[i];
					currentMobAttack.Attack();
					break;
				}
			}
		}

		void Damaged(object sender, System.EventArgs args)
		{
			StopAllCoroutines();
			for (int i = 0; i < attacks.Count; i++)
			{
				attacks[i].StopAttack();
			}
		}

		public override AnimationState AnimationState
		{
			get
			{
				return AnimationState.Attack;
			}
		}

		public override bool WantsControl
		{
			get
			{
				return currentMobAttack.Attacking;
			}
		}

		public override void OnLoseControl()
		{
			StopAllCoroutines();

			for (int i = 0; i < attacks.Count; i++)
			{
				attacks[i].StopAttack();
			}
		}

		public override bool ShouldApplyGravity
		{
			get
			{
				return false;
			}
		}

		public bool CanStopOtherMovement
		{
			get
			{
				return false;
			}
		}
	}
}
