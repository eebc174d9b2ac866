/*
 * Preparation state, used while the entity is grounded and holding the Preparation input. Facing
 * follows the digital horizontal axis, and Action does nothing.
 */
using UnityEngine;

namespace EntityManager
{
	public class PreparationController : EntityController, ICustomController
	{
		public override int FacingDirection
		{
			get
			{
				return entity.Input.HorizontalAxisDigital;
			}
		}

		public bool WantsAction
		{
			get
			{
				return entity.Grounded && entity.Input.GetKey("Preparation");
			}
		}

		public void Action()
		{
		}

		public override AnimationState AnimationState
		{
			get
			{
				return AnimationState.Preparation;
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
