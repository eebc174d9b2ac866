/*
 * Moves an entity horizontally on the ground, one frame per DoMove call. DoMove picks a speed cap
 * from the walk, run and swim state, removes velocity in proportion to friction, adds input-scaled
 * acceleration without pushing past the cap, and zeroes small drift when no force was applied. It
 * then translates the entity and starts or stops a looping run sound. The AnimationState and
 * FacingDirection getters read the same input and velocity to choose a pose and a facing. The swim
 * controller is fetched from the entity on first use and cached.
 */
namespace EntityManager
{
    using UnityEngine;

    public class GroundController : EntityController, IGroundController
    {
        #region Variables
        public float acceleration;
        public float walkMaxSpeed;
        public float walkMaxSpeedBoosted;
        public float runMaxSpeed;
        public bool hasSlide;
        /// <summary>
        /// Fraction of the velocity removed per second: with friction 5 and a deltaTime of 0.02,
        /// each frame removes 10% of the speed.
        /// </summary>
        public float friction;
        /// <summary>
        /// Speed below which the velocity is snapped to zero in frames where no input force was
        /// applied.
        /// </summary>
        public float ignoreSpeed;
        /// <summary>
        /// Compared with the digital axis times the acceleration, so an acceleration at or below
        /// this value makes the input do nothing.
        /// </summary>
        public float ignoreForce;
        /// <summary>
        /// Set when input force is applied and cleared at the end of DoMove, so it only holds
        /// during a single call.
        /// </summary>
        bool hasAppliedForce;
        public bool useAnalogueInput = false;
        public bool useBackWalkInput = false;

        bool boostWalkSpeed;

        ISwimController swimController;
        #endregion
        public bool BoostWalkSpeed
        {
            get { return boostWalkSpeed; }
            set { boostWalkSpeed = value; }
        }

        public float WalkMaxSpeed
        {
            get
            {
                if (boostWalkSpeed)
                    return walkMaxSpeedBoosted;

                return walkMaxSpeed;
            }
        }

        ISwimController SwimController
        {
            // Caches the entity's swim controller on first access; while that lookup returns null,
            // it is repeated on each access.
            get
            {
                if (swimController == null)
                    swimController = entity.SwimController;

                return swimController;
            }
        }

        public Hands hands;
        public SFX loopSound;
        SFX loopSoundInstance;

        public override AnimationState AnimationState
        {
            get
            {
                // With no input, or input against the current velocity, an entity that is already
                // Idle stays Idle.
                if (entity.Input.HorizontalAxisDigital == 0 || (entity.Input.HorizontalAxisDigital == 1 && entity.Velocity.x < 0 || entity.Input.HorizontalAxisDigital == -1 && entity.Velocity.x > 0))
                {
                    if (entity.AnimationState == AnimationState.Idle)
                        return AnimationState.Idle;
                }

                if (entity.Input.HorizontalAxisDigital > 0)
                {
                    // Input against the current velocity means the entity is still moving the
                    // other way, so it shows SlideMove when sliding is enabled.
                    if (entity.Velocity.x < 0)
                    {
                        return hasSlide ? AnimationState.SlideMove : AnimationState.Walk;
                    }

                    if (entity.Input.RunButton)
                    {
                        if (entity.FacingDirection < 0)
                            return AnimationState.BackRun;

                        return AnimationState.Run;
                    }

                    if (entity.FacingDirection < 0)
                        return AnimationState.BackWalk;

                    return AnimationState.Walk;

                }

                if (entity.Input.HorizontalAxisDigital < 0)
                {
                    if (entity.Velocity.x > 0)
                    {
                        return hasSlide ? AnimationState.SlideMove : AnimationState.Walk;
                    }

                    if (entity.Input.RunButton)
                    {
                        if (entity.FacingDirection > 0)
                            return AnimationState.BackRun;
                        return AnimationState.Run;
                    }

                    if (entity.FacingDirection > 0)
                        return AnimationState.BackWalk;

                    return AnimationState.Walk;

                }

                // With no input, a slide is shown only above the walk cap: with walkMaxSpeed 3, a
                // speed of 5 gives Slide and a speed of 2 gives Idle.
                if (hasSlide)
                {
                    if (entity.Velocity.x != 0)
                    {
                        if (Mathf.Abs(entity.Velocity.x) > WalkMaxSpeed)
                        {
                            return AnimationState.Slide;
                        }
                    }
                }

                return AnimationState.Idle;
            }
        }

        public override int FacingDirection
        {
            get
            {
                // While sliding, the entity faces along its velocity; at zero velocity this falls
                // through to the input checks.
                if (entity.AnimationState == AnimationState.Slide)
                {
                    if (entity.Velocity.x > 0)
                        return 1;
                    else if (entity.Velocity.x < 0)
                        return -1;
                }

                // The BackWalk key flips the facing against the input, so the entity moves
                // backwards; with no input the result is 0.
                if (useBackWalkInput && entity.Input.GetKey("BackWalk"))
                    return entity.Input.HorizontalAxisDigital * -1;

                return entity.Input.HorizontalAxisDigital;
            }
        }
        public override void DoMove()
        {
            float maxSpeed;
            float usedAcceleration = acceleration;

            // Handle Swimming
            if (SwimController != null && SwimController.GetDeepness() >= LiquidDeepness.Chest)
            {
                usedAcceleration = SwimController.Acceleration;

                if (entity.Input.RunButton)
                {
                    // Holding a bow or using an item cuts the run cap to 70%.
                    maxSpeed = Mathf.Min((hands && (hands.HoldingBow || hands.UsingItem) ? runMaxSpeed * .7f : runMaxSpeed), SwimController.MaxSpeed);
                }
                else
                {
                    maxSpeed = Mathf.Min(WalkMaxSpeed, SwimController.MaxSpeed);
                }
            }
            else // Default Movements
            {

                if (entity.Input.RunButton)
                {
                    maxSpeed = hands && (hands.HoldingBow || hands.UsingItem) ? runMaxSpeed * .7f : runMaxSpeed;
                }
                else
                {
                    maxSpeed = WalkMaxSpeed;
                }
            }

            // Slow down if we are not facing the input direction.
            if (entity.Input.HorizontalAxisDigital != entity.FacingDirection)
            {
                // The net factor is 0.5 / 0.7 ≈ 0.714: a bow-limited run cap of 7 becomes 7 / 0.7
                // * 0.5 = 5.
                maxSpeed /= .7f;
                maxSpeed *= .5f;
            }

            #region Friction
            // Apply friction
            if (entity.Velocity.x > 0)
            {

                // Subtracts velocity times friction times deltaTime; if friction * deltaTime
                // exceeds 1, the sign flips and the check below clamps the velocity to zero.
                entity.AddVelocity(-entity.Velocity.x * friction * Time.deltaTime, 0);
                if (entity.Velocity.x < 0)
                    entity.SetVelocityX(0);


            }
            else if (entity.Velocity.x < 0)
            {
                entity.AddVelocity(-entity.Velocity.x * friction * Time.deltaTime, 0);
                if (entity.Velocity.x > 0)
                    entity.SetVelocityX(0);
            }
            #endregion

            // This test uses the digital axis even when analogue input drives the acceleration, so
            // zero digital input never applies force.
            if (Mathf.Abs(entity.Input.HorizontalAxisDigital * usedAcceleration) > ignoreForce)
            {
                if (entity.AnimationState == AnimationState.Slide)
                {
                    // Halve acceleration while sliding
                    usedAcceleration = (useAnalogueInput ? entity.Input.HorizontalAxis : entity.Input.HorizontalAxisDigital) * (usedAcceleration / 2) * Time.deltaTime;
                }
                else
                {
                    usedAcceleration = (useAnalogueInput ? entity.Input.HorizontalAxis : entity.Input.HorizontalAxisDigital) * usedAcceleration * Time.deltaTime;
                }

                // MAX SPEED
                if (entity.Velocity.x + usedAcceleration > maxSpeed)
                {
                    if (entity.Velocity.x < maxSpeed)
                        entity.SetVelocityX(maxSpeed);
                }
                else if (entity.Velocity.x + usedAcceleration < -maxSpeed)
                {
                    if (entity.Velocity.x > -maxSpeed)
                        entity.SetVelocityX(-maxSpeed);
                }
                else
                {
                    entity.AddVelocity(usedAcceleration, 0);
                }

                hasAppliedForce = true;
            }
            // Snaps slow drift to zero only in frames without input force, so friction does not
            // leave the entity creeping.
            if (!hasAppliedForce)
            {
                if (entity.Velocity.x > 0)
                {
                    if (entity.Velocity.x < ignoreSpeed)
                    {
                        entity.SetVelocityX(0);
                    }
                }
                if (entity.Velocity.x < 0)
                {
                    if (entity.Velocity.x > -ignoreSpeed)
                        entity.SetVelocityX(0);
                }
            }

            entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);

            hasAppliedForce = false;

            // The loop sound plays only while run is held and the speed is above 0.5; otherwise it
            // is stopped.
            if (loopSound)
            {
                if (entity.Input.RunButton && Mathf.Abs(entity.Velocity.x) > .5f)
                    PlayLoopSound();
                else
                    StopLoopSound();
            }
        }

        void PlayLoopSound()
        {
            // Spawns and plays a new instance only when none is held, so calling this every frame
            // does not stack sounds.
            if (!loopSoundInstance)
            {
                loopSoundInstance = AudioManager.Instance.Spawn(loopSound, transform);
                loopSoundInstance.Play();
            }
        }

        void StopLoopSound()
        {
            if (loopSoundInstance)
            {
                loopSoundInstance.Stop();
                // Clearing the reference lets the next PlayLoopSound spawn a fresh instance.
                loopSoundInstance = null;
            }
        }

        public override void OnLoseControl()
        {
            // Stops the run sound when control is lost, since DoMove no longer runs to stop it.
            StopLoopSound();
        }
    }
}
