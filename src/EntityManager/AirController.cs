/*
 * Drives an entity through the air: WantsJump decides whether a jump may start, Jump and the
 * DoJump coroutine apply the launch velocity after a delay, and DoMove then steers horizontally
 * and applies gravity each frame. jumpStart ties these together. It blocks a repeated jump, keeps
 * WantsControl true while the launch is pending, and is cleared once the entity leaves the ground,
 * lands, or loses control. jumpCounter and maxJumps allow extra jumps in mid-air, and
 * jumpButtonHeld lets an early release of the button shorten the rise.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public class AirController : EntityController, IAirController
    {
        public float jumpVelocity;
        public float consecutiveJumpVelocity;
        public float jumpDelay;
        public float runningJumpDelay;
        public int maxJumps;
        /// <summary>
        /// Counts jumps since the entity was last grounded; zero selects jumpVelocity and anything
        /// higher selects consecutiveJumpVelocity.
        /// </summary>
        protected int jumpCounter;
        public float acceleration;
        public float maxSpeed;
        public float drag;
        public bool useAnalogueInput;

        protected float readyToJumpTimer;
        protected bool jumpStart;
        protected bool jumpButtonHeld;
        protected float jumpTimer;
        /// <summary>
        /// Becomes true once the entity has left the ground or 0.1 seconds have passed since Jump,
        /// so a landing is only detected after takeoff.
        /// </summary>
        protected bool ungroundedOnce;
        protected bool showJumpStartedAnimation;
        protected bool hasReceivedCounterInput;
        /// <summary>
        /// Sign of the horizontal velocity at launch (1, -1 or 0); MoveInX uses it to keep momentum
        /// until the player steers against it.
        /// </summary>
        protected int initialDirection;

        public bool JumpButtonHeld { get { return jumpButtonHeld; } set { jumpButtonHeld = value; } }

        public override AnimationState AnimationState
        {
            get
            {
                // One-shot flag: the first read after it is set reports Jump and clears it, and
                // later reads fall back to Airborne or Fall.
                if (showJumpStartedAnimation)
                {
                    showJumpStartedAnimation = false;
                    return AnimationState.Jump;
                }

                if (entity.Velocity.y >= 0f)
                {
                    return AnimationState.Airborne;
                }
                else
                {
                    return AnimationState.Fall;
                }
            }
        }

        public override int FacingDirection
        {
            get
            {
                return entity.Input.HorizontalAxisDigital;
            }
        }

        public bool WantsJump
        {
            get
            {
                if (entity.IsColliding(RaycastDirection.Up))
                {
                    return false;
                }

                // Within this class the counter is only reset here, so it is refreshed only when
                // WantsJump is polled while grounded.
                if (entity.Grounded)
                {
                    jumpCounter = 0;
                }

                // A counter of zero while airborne, as after walking off a ledge, refuses the
                // jump, so mid-air jumps need an earlier jump.
                if (entity.Grounded || jumpCounter != 0)
                {
                    if (jumpCounter < maxJumps)
                    {
                        if (entity.Input.GetKeyDown("Jump") && !jumpStart)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public void Jump()
        {
            jumpStart = true;
            jumpButtonHeld = true;

            if (entity.Grounded)
            {
                ungroundedOnce = false;
            }

            // Grace period that DoMove checks before forcing ungroundedOnce to true.
            jumpTimer = Time.time + 0.1f;
            StartCoroutine(DoJump());
        }

        IEnumerator DoJump()
        {
            // The delay is chosen from the animation at call time: runningJumpDelay when running,
            // otherwise jumpDelay.
            yield return new WaitForSeconds(entity.AnimationState == AnimationState.Run ? runningJumpDelay : jumpDelay);
            entity.SetVelocityY(jumpCounter == 0 ? jumpVelocity : consecutiveJumpVelocity);
            jumpCounter++;

            if (entity.Velocity.x > 0)
            {
                initialDirection = 1;
            }
            else if (entity.Velocity.x < 0)
            {
                initialDirection = -1;
            }
            else
            {
                initialDirection = 0;
            }

            // Horizontal input is ignored again until MoveInX sees counter input or a speed within
            // maxSpeed.
            hasReceivedCounterInput = false;
        }

        public override void DoMove()
        {
            if (!entity.ReallyGrounded || Time.time > jumpTimer)
            {
                ungroundedOnce = true;
            }

            if (jumpStart)
            {
                // Landing: the entity was airborne once, is grounded again and is not moving up
                // quickly, so the jump phase ends.
                if (ungroundedOnce && entity.Grounded && entity.Velocity.y < 0.5f)
                {
                    jumpStart = false;
                }
                else
                {
                    if (!entity.Grounded || entity.Velocity.y < 0)
                    {
                        jumpStart = false;
                    }
                    // Set on each frame the launch is pending, so AnimationState reports Jump
                    // whenever it is read during that phase.
                    showJumpStartedAnimation = true;
                }
            }
            MoveInX();
            MoveInY();
        }

        protected virtual void MoveInX()
        {
            if (!hasReceivedCounterInput)
            {
                // Steering resumes when the jump had no horizontal direction, the player pushes
                // against it, or drag has brought |vx| down to maxSpeed. For example, a launch at
                // vx 12 with maxSpeed 8 keeps input off until drag slows it to 8.
                if (initialDirection == 0 || entity.Input.HorizontalAxisDigital == -initialDirection || Mathf.Abs(entity.Velocity.x) <= maxSpeed)
                {
                    hasReceivedCounterInput = true;
                }
            }
            
            // Drag removes drag*dt of the speed each frame (vx 10, drag 2, dt 0.02 loses 0.4); the
            // sign check stops a large step from flipping direction.
            if (entity.Velocity.x > 0f)
            {
                entity.AddVelocity(-entity.Velocity.x * drag * Time.deltaTime, 0);
                if (entity.Velocity.x < 0f)
                {
                    entity.SetVelocityX(0);
                }
            }
            else if (entity.Velocity.x < 0f)
            {
                entity.AddVelocity(-entity.Velocity.x * drag * Time.deltaTime, 0);
                if (entity.Velocity.x > 0f)
                {
                    entity.SetVelocityX(0);
                }
            }

            if (hasReceivedCounterInput)
            {
                float addVelocity = (useAnalogueInput ? entity.Input.HorizontalAxis : entity.Input.HorizontalAxisDigital) * acceleration * Time.deltaTime;
                // Caps only when this step would cross the limit from below; adding 1 to vx 7.5
                // with maxSpeed 8 sets exactly 8.
                if (entity.Velocity.x + addVelocity > maxSpeed && entity.Velocity.x < maxSpeed)
                {
                    entity.SetVelocityX(maxSpeed);
                }
                else if (entity.Velocity.x + addVelocity < -maxSpeed && entity.Velocity.x > -maxSpeed)
                {
                    entity.SetVelocityX(-maxSpeed);
                }
                else
                {
                    entity.AddVelocity(addVelocity, 0);
                }
            }

            entity.Translate(entity.Velocity.x * Time.deltaTime, 0f);
        }

        protected virtual void MoveInY()
        {
            // Once the button is released the flag stays false until the next Jump.
            if (jumpButtonHeld)
            {
                if (!entity.Input.GetKey("Jump"))
                {
                    jumpButtonHeld = false;
                }
            }
            else if (entity.Velocity.y > 0f)
            {
                // Extra gravity while rising without the button held, scaled by (vy - 1) * 0.3; at
                // vy 11 it is three times the normal step, which cuts the jump short.
                entity.AddVelocity(0, entity.DefaultGravity * Time.deltaTime * (entity.Velocity.y - 1) * 0.3f);
            }

            // Normal gravity is added here each frame, while ShouldApplyGravity reports false for
            // this controller.
            entity.AddVelocity(0, entity.DefaultGravity * Time.deltaTime);
            entity.Translate(0f, entity.Velocity.y * Time.deltaTime, true);
        }

        public override void ForceStop()
        {
            // Clearing jumpStart ends WantsControl and lets a new jump be accepted.
            jumpStart = false;
        }

        public override bool WantsControl
        {
            get
            {
                // Control is requested only while a launch is pending; ordinary airborne movement
                // does not ask for it.
                if (jumpStart) return true;
                return false;
            }
        }

        public override void OnLoseControl()
        {
            jumpStart = false;
        }

        public override bool ShouldApplyGravity { get { return false; } }
    }
}
