/*
 * Hurt state controller: WantsHurt decides whether a hit interrupts the entity, and Hurt records
 * the hit, plays the hit sound and sets the hurt timer. For strong hits, Hurt also pushes the
 * entity away. WantsControl keeps control until that timer runs out, and during knockback it can
 * extend the timer until the entity lands. OnLoseControl clears the knockback state. While in
 * control, DoMove damps horizontal speed and moves the entity on both axes. FacingDirection comes
 * from the last hit, so Hurt must run before the other members read lastDamageInfo or the timers.
 */
using UnityEngine;

namespace EntityManager{
    public class DamageController : EntityController, IDamageController {
        #region Customizable Variables
        public float weakHurtTime;
        public float strongHurtTime;
        
        public float minKnockbackTime;
        
        public Vector2 knockbackStrength;

        public bool hurtWeakAttacks;
        [Range(0.0F, 1.0F)]
        public float hurtWeakPorcentage;
        public float hurtWeakCooldown;

        public bool knockbackWithStrongAttacks;
        public bool wantsControlUntilGrounded;

        public SFX hitSound;

        public bool sameHitAnimationForKnockback = true;
        #endregion

        #region Other Variables
        /// <summary>
        /// Set only by strong hits when knockbackWithStrongAttacks is on, and cleared in
        /// OnLoseControl.
        /// </summary>
        protected bool knockback;
        /// <summary>
        /// Remembers whether the previous WantsControl read saw the entity grounded, so that a
        /// landing is handled only once.
        /// </summary>
        protected bool groundedLastCheck;
        /// <summary>
        /// Absolute Time.time before which the random weak interruption is not rolled.
        /// </summary>
        protected float weakCooldownTimer;
        /// <summary>
        /// Absolute Time.time until which WantsControl stays true.
        /// </summary>
        protected float timer;
        protected float knockbackTimer;
        protected DamageInfo lastDamageInfo;
        #endregion

        public virtual bool WantsHurt(DamageInfo info){
            // The roll is skipped while the entity is attacking or during the cooldown set by the
            // last Hurt. For example, with hurtWeakPorcentage at 0.3, about 30% of eligible hits
            // pass.
            if (hurtWeakAttacks && !entity.IsAttacking() && Time.time > weakCooldownTimer){
                if (Random.value <= hurtWeakPorcentage){
                    return true;
                }
            }

            // Strong hits always interrupt, whatever the roll gave.
            if (info.HitPower == HitPower.Strong)
                return true;

            return false;
        }

        public virtual void Hurt(DamageInfo info){
            // SFX
            if (hitSound)
                AudioManager.Instance.Spawn(hitSound, transform).Play();

            // Any hurt, weak or strong, restarts the weak-hit cooldown.
            weakCooldownTimer = Time.time + hurtWeakCooldown;

            // FacingDirection reads this, so it also sets the knockback direction below.
            lastDamageInfo = info;

            // Knockback mode, with its minimum duration, starts only for strong hits when this
            // flag is set. Otherwise only the hurt duration is chosen.
            if (knockbackWithStrongAttacks){
                if (info.HitPower == HitPower.Strong){
                    knockback = true;
                    timer = Time.time + strongHurtTime;
                    knockbackTimer = Time.time + minKnockbackTime;
                } else {
                    timer = Time.time + weakHurtTime;
                }
            } else {
                timer = Time.time + (info.HitPower == HitPower.Strong ? strongHurtTime : weakHurtTime);
            }

            // Knockback
            if (info.HitPower == HitPower.Strong){
                // For example, Direction.x of 1 gives a facing of -1, so the X velocity becomes
                // +knockbackStrength.x and the entity is pushed along the hit.
                entity.Velocity = new Vector2(FacingDirection * -1 * knockbackStrength.x, knockbackStrength.y);
            }
        }

        public override int FacingDirection {
            get {
                // The cast truncates before negating, so a fractional X such as 0.7 gives 0.
                return (int) lastDamageInfo.Direction.x * -1;
            }
        }
        public override AnimationState AnimationState {
            get {
                if (knockback && !sameHitAnimationForKnockback){
                    // The knockback end animation shows only after the minimum knockback time has
                    // passed and the entity is grounded.
                    if (Time.time > knockbackTimer && entity.Grounded){
                        return AnimationState.KnockbackEnd;
                    }
                    return AnimationState.Knockback;
                }
                return AnimationState.Hurt;
            }
        }

        public override bool WantsControl {
            get {
                if (knockback){
                    // While the entity is airborne during knockback, control is kept whatever the
                    // timer says.
                    if (wantsControlUntilGrounded){
                        if (!entity.Grounded){
                            groundedLastCheck = false;
                            return true;
                        }
                        // The flag makes this extension happen once per landing. Because the flag
                        // starts false, the first grounded read also extends the timer even if the
                        // entity never left the ground.
                        if (!groundedLastCheck){
                            // Give aditional time
                            timer = Time.time + strongHurtTime;
                        }
                        groundedLastCheck = true;
                    }
                }

                return Time.time < timer;
            }
        }
        public override void OnLoseControl (){
            // Resetting here means the next weak hit does not inherit knockback from this one.
            knockback = false;
            groundedLastCheck = false;
        }

        #region Custom Physics
        public bool applyGravity = true;
        public 
        override void DoMove (){
            MoveInX();
            MoveInY();
        }

        protected virtual void MoveInX(){
            // Damping scales with speed. For example, at 10 units/s and 60 FPS, X drops by 10*3/60
            // = 0.5 in one frame.
            float Air_Resistance = 3;
            // Check X velocity to remove it if its to high (must be in reverse direction ofc)
            if (entity.Velocity.x > 0){
                entity.AddVelocity(-entity.Velocity.x * Air_Resistance * Time.deltaTime, 0);
                // Clamping to zero stops a long frame, where deltaTime*3 is above 1, from flipping
                // the direction.
                if (entity.Velocity.x < 0){
                    entity.SetVelocityX(0);
                }
            } else if (entity.Velocity.x < 0){
                entity.AddVelocity(-entity.Velocity.x * Air_Resistance * Time.deltaTime, 0);
                if (entity.Velocity.x > 0){
                    entity.SetVelocityX(0);
                }
            }

            // Apply velocity
            entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);
        }

        protected virtual void MoveInY(){
            // Vertical velocity is not damped here; it is only translated.
            entity.Translate(0, entity.Velocity.y * Time.deltaTime, true);
        }
        #endregion

        #region Override stuff
        public override bool ShouldApplyGravity{
            get {
                // The applyGravity value set in the inspector decides gravity during the hurt
                // state.
                return applyGravity;
            }
        }
        #endregion

    }
}
