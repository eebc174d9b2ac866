/*
 * Performs a backward hop. WantsAction accepts the Backstep key when the entity is grounded, the
 * pointer is not over a UI element and some stamina remains. Action pays the stamina, raises
 * BackStep and starts a coroutine that sets the launch velocity after startDelay. Reading
 * AnimationState after minDuration while grounded starts the end phase, and WantsControl stays
 * true until endDuration after that.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace EntityManager
{
    public class BackStepController : EntityController, ICustomController
    {
        public event EventHandler BackStep;
        private void OnBackStep()
        {
            if (BackStep != null)
            {
                BackStep(this, EventArgs.Empty);
            }
        }

        public int staminaCost;

        public Vector2 distance;
        public float startDelay;
        public float minDuration;
        public float endDuration;
        float endTimer;
        float minTimer;
        bool endStarted;

        public SFX sound;

        public override int FacingDirection
        {
            get { return 0; }
        }

        public bool WantsAction
        {
            get
            {
                if (entity.Input.GetKeyDown("Backstep") && entity.Grounded && !EventSystem.current.IsPointerOverGameObject())
                {
                    // Only stamina above zero is needed, not the full staminaCost; SpendStamina
                    // clamps any shortfall at zero.
                    if (entity.EntityInfo.CurrentStamina <= 0)
                    {
                        MessageManager.Instance.AddLangMessage("No Stamina");
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        public void Action()
        {
            if (sound)
            {
                AudioManager.Instance.Spawn(sound, entity.transform).Play();
            }
            OnBackStep();
            entity.EntityInfo.SpendStamina(staminaCost);
            // Resetting endStarted lets AnimationState begin a fresh end phase for this step.
            minTimer = Time.time + minDuration;
            endStarted = false;
            StartCoroutine(DoAction());
        }

        IEnumerator DoAction()
        {
            yield return new WaitForSeconds(startDelay);
            // Pushes away from the facing side: facing 1 with distance (6, 3) gives velocity (-6,
            // 3).
            entity.Velocity = new Vector2(entity.LastFacedDirection * -1 * distance.x, distance.y);
        }

        public override AnimationState AnimationState
        {
            get
            {
                if (Time.time > minTimer && entity.Grounded)
                {
                    // The end phase starts inside this getter, so it begins only once something
                    // reads AnimationState, and only once per step.
                    if (!endStarted)
                    {
                        endStarted = true;
                        endTimer = Time.time + endDuration;
                        // A short backward slide of 2.5 for the landing recovery.
                        entity.SetVelocityX(2.5f * entity.LastFacedDirection * -1);
                    }
                    return AnimationState.BackStepEnd;
                }
                else
                {
                    return AnimationState.BackStep;
                }
            }
        }

        public override void DoMove()
        {
            MoveInX();
            MoveInY();
        }

        protected virtual void MoveInX()
        {
            // Fixed drag: vx -6 at dt 0.02 gains 0.36 and becomes -5.64.
            float drag = 3;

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

            entity.Translate(entity.Velocity.x * Time.deltaTime, 0f);
        }

        protected virtual void MoveInY()
        {
            // Vertical speed is applied here but never changed.
            entity.Translate(0f, entity.Velocity.y * Time.deltaTime, true);
        }

        public override bool WantsControl
        {
            get
            {
                // Holds control through the whole step and until endTimer expires after the end
                // phase begins.
                if (!endStarted) return true;
                if (Time.time < endTimer) return true;
                return false;
            }
        }

        public bool CanStopOtherMovement
        {
            get { return true; }
        }
    }
}
