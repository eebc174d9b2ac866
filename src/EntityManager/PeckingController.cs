/*
 * Pecking state, used while the entity is grounded and holding the Pecking input. It reports a
 * facing direction of 0 and slows horizontal motion to a stop.
 */
using UnityEngine;

namespace EntityManager
{
	public class PeckingController : EntityController, ICustomController
	{
		public override int FacingDirection
		{
			get
			{
				return 0;
			}
		}

		public bool WantsAction
		{
			get
			{
				return entity.Grounded && entity.Input.GetKey("Pecking");
			}
		}

		public void Action()
		{
		}

		public override AnimationState AnimationState
		{
			get
			{
				return AnimationState.Peck;
			}
		}

		public override void DoMove()
		{
			float decayMultiplier = 3;

			// Each frame removes 3·v·dt of the velocity, so v=2 at dt=0.02 drops to 1.88. A frame
			// long enough to push past zero is clamped to 0.
			if (entity.Velocity.x > 0)
			{
				entity.AddVelocity(-entity.Velocity.x * decayMultiplier * Time.deltaTime, 0);

				if (entity.Velocity.x < 0)
				{
					entity.SetVelocityX(0);
				}
			}
			else if (entity.Velocity.x < 0)
			{
				entity.AddVelocity(-entity.Velocity.x * decayMultiplier * Time.deltaTime, 0);

				if (entity.Velocity.x > 0)
				{
					entity.SetVelocityX(0);
				}
			}

			entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);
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
