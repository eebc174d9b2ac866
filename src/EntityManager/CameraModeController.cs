/*
 * Free-flying movement mode with no collisions or gravity: the first DoMove hides charRenderer and
 * disables the listed colliders, and OnLoseControl restores them. Both axes use the same scheme of
 * proportional drag, digital-input acceleration and a maxSpeed cap, so movement eases to a stop
 * when input is released.
 */
using UnityEngine;

namespace EntityManager
{
    public class CameraModeController : EntityController
    {
        public float acceleration;
        public float maxSpeed;

        public float drag;

        public MeshRenderer charRenderer;
        public Collider[] collidersToDeactivate;

        /// <summary>
        /// Tracks whether the hide step has run, so Activate is called only on the first DoMove
        /// after taking control.
        /// </summary>
        private bool active;

        public override bool ShouldDoCollisions { get { return false; } }
        public override bool ShouldApplyGravity { get { return false; } }

        public override int FacingDirection
        {
            get
            {
                // Dead zone: analogue input of 0.3 or less leaves the facing at 0.
                return Mathf.Abs(entity.Input.HorizontalAxis) > 0.3f ? entity.Input.HorizontalAxisDigital : 0;
            }
        }

        private void Activate()
        {
            active = true;
            charRenderer.enabled = false;
            foreach (var collider in collidersToDeactivate)
            {
                collider.enabled = false;
            }
        }

        private void Deactivate()
        {
            active = false;
            charRenderer.enabled = true;
            foreach (var collider in collidersToDeactivate)
            {
                collider.enabled = true;
            }
        }

        public override void DoMove()
        {
            if (!active)
            {
                Activate();
            }

            MoveInX();
            MoveInY();
        }

        public override void OnLoseControl()
        {
            Deactivate();
        }

        protected virtual void MoveInX()
        {
            if (entity.Velocity.x > 0f)
            {
                // Drag removes drag*dt of the speed per frame; the sign check stops an overshoot
                // from reversing direction.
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

            float addVelocity = entity.Input.HorizontalAxisDigital * acceleration * Time.deltaTime;
            // Caps only when crossing the limit from below: vx 9.5 plus 1 with maxSpeed 10 sets
            // exactly 10.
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

            entity.Translate(entity.Velocity.x * Time.deltaTime, 0f);
        }

        protected virtual void MoveInY()
        {
            if (entity.Velocity.y > 0f)
            {
                // Applies the same drag as the horizontal axis to vertical speed.
                entity.AddVelocity(0, -entity.Velocity.y * drag * Time.deltaTime);
                if (entity.Velocity.y < 0f)
                {
                    entity.SetVelocityY(0);
                }
            }
            else if (entity.Velocity.y < 0f)
            {
                entity.AddVelocity(0, -entity.Velocity.y * drag * Time.deltaTime);
                if (entity.Velocity.y > 0f)
                {
                    entity.SetVelocityY(0);
                }
            }

            // Up and down come from the vertical digital axis instead of gravity.
            float addVelocity = entity.Input.VerticalAxisDigital * acceleration * Time.deltaTime;
            if (entity.Velocity.y + addVelocity > maxSpeed && entity.Velocity.y < maxSpeed)
            {
                entity.SetVelocityY(maxSpeed);
            }
            else if (entity.Velocity.y + addVelocity < -maxSpeed && entity.Velocity.y > -maxSpeed)
            {
                entity.SetVelocityY(-maxSpeed);
            }
            else
            {
                entity.AddVelocity(0, addVelocity);
            }

            entity.Translate(0f, entity.Velocity.y * Time.deltaTime, true);
        }
    }
}
