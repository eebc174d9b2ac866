/*
 * Puts a grounded entity to sleep while down is held. It takes control, reports crouching and the
 * Sleep animation, stops horizontal movement, and spawns a floating particle effect. When control
 * is lost, emission stops and the effect is destroyed four seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
	public class SleepController : EntityController, ICrouchController
	{
		public GameObject zzzParticle;
		ParticlePlayground.PlaygroundParticlesC zzzParticleActive;
		[HideInInspector]
		public Vector3 zzzPos;

		public override bool WantsControl
		{
			get
			{
				// VerticalAxisDigital of -1 means down is held. WantsCrouch reuses this, so crouch
				// and sleep start together.
				return entity.Grounded && entity.Input.VerticalAxisDigital == -1;
			}
		}

		public override bool Crouching
		{
			get
			{
				return true;
			}
		}

		public override int FacingDirection
		{
			get
			{
				return 0;
			}
		}

		public bool WantsCrouch
		{
			get
			{
				return WantsControl;
			}
		}

		public void Crouch()
		{
			entity.SetVelocityX(0);

			if (zzzParticle)
			{
				// zzzPos.x is mirrored by the facing direction, and again when invertedDirection
				// is set. An offset of 0.5 facing -1, not inverted, lands 0.5 to the left.
				GameObject zzz = Instantiate(zzzParticle, transform.position + new Vector3(zzzPos.x * entity.LastFacedDirection * (entity.invertedDirection ? -1 : 1), zzzPos.y), Quaternion.identity);
				zzz.transform.parent = transform;
				zzzParticleActive = zzz.GetComponent<ParticlePlayground.PlaygroundParticlesC>();
			}
		}

		public override void OnLoseControl()
		{
			if (zzzParticleActive)
			{
				zzzParticleActive.emit = false;
				// Emission stops first, and the 4-second delay before destruction leaves room for
				// particles with a 2-second lifetime to fade out.
				zzzParticleActive.lifetime = 2.0f;
				StartCoroutine(DestroyZzzParticle(zzzParticleActive));
			}
		}

		IEnumerator DestroyZzzParticle(ParticlePlayground.PlaygroundParticlesC zzz)
		{
			yield return new WaitForSeconds(4.0f);
			Destroy(zzz.gameObject);
		}

		public override AnimationState AnimationState
		{
			get
			{
				return AnimationState.Sleep;
			}
		}
	}
}
