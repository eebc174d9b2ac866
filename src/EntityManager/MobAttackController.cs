/*
 * Runs a timed melee attack for a mob. Action zeroes velocity and starts two coroutines: one plays
 * the sound after soundDelay, the other arms the hitbox after hitboxActivateDelay and disarms it
 * hitboxActiveTime later. The attacking flag spans that window and drives WantsControl, so the
 * controller keeps control until the hitbox is off. Taking damage or dying cancels both coroutines
 * and disarms at once. Buff scales damage until a deadline.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
	public class MobAttackController : EntityController, ICustomController
	{
		public HitBox hitbox;
		public int minAtkDmg;
		public int maxAtkDmg;
		public DamageType damageType;
		public HitPower hitPower;
		public SFX sound;

		public float soundDelay;
		public float hitboxActivateDelay;
		public float hitboxActiveTime;

		private float buffPorcentage;
		private float buffTime;
		private bool attacking;

		/// <summary>
		/// Both Damaged and Death go to the same handler, so either one cancels an attack that is
		/// in progress.
		/// </summary>
		public override EntityController Init(Entity entity)
		{
			entity.Damaged += Damaged;
			entity.Death += Damaged;

			return base.Init(entity);
		}

		public bool WantsAction
		{
			get
			{
				return entity.Input.GetKey("Attack");
			}
		}

		public void Action()
		{
			entity.Velocity = new Vector2(0, 0);
			StartCoroutine(DoAttack());
			StartCoroutine(DoPlaySound());
		}

		void Damaged(object sender, System.EventArgs args)
		{
			// This also stops the pending sound, so an interrupted attack stays silent.
			StopAllCoroutines();
			hitbox.Deactivate();
			attacking = false;
		}

		IEnumerator DoPlaySound()
		{
			yield return new WaitForSeconds(soundDelay);
			AudioManager.Instance.Spawn(sound, transform).Play();
		}

		IEnumerator DoAttack()
		{
			attacking = true;
			yield return new WaitForSeconds(hitboxActivateDelay);

			// The buff is checked when the hitbox is armed, not when Action starts. With
			// buffPorcentage 1.5 and a 10–20 range, the damage range becomes 15–30, rounded.
			// buffTime starts at 0, so no buff applies until Buff is called.
			if (buffTime > Time.time)
			{
				hitbox.Activate(DamageInfoFactory.Create(Mathf.RoundToInt(minAtkDmg * buffPorcentage), Mathf.RoundToInt(maxAtkDmg * buffPorcentage), damageType, entity, hitPower, null));
			}
			else
			{
				hitbox.Activate(DamageInfoFactory.Create(minAtkDmg, maxAtkDmg, damageType, entity, hitPower, null));
			}

			yield return new WaitForSeconds(hitboxActiveTime);
			hitbox.Deactivate();
			attacking = false;
		}

		/// <summary>
		/// buffTime is stored as an absolute deadline: calling at Time.time 50 with 5 gives 55.
		/// </summary>
		public void Buff(float buffPorcentage, float buffTime)
		{
			this.buffPorcentage = buffPorcentage;
			this.buffTime = Time.time + buffTime;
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
				return attacking;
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
