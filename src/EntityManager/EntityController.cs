using UnityEngine;
namespace EntityManager
{
    public abstract class EntityController : MonoBehaviour
    {
        protected Entity entity;

        public virtual bool ShouldApplyGravity
        {
            get { return true; }
        }

        public virtual float CurrentGravity
        {
            get { return entity.DefaultGravity; }
        }

        public virtual bool ShouldDoCollisions
        {
            get { return true; }
        }

        public virtual bool ShouldDoPassthroughCollisions
        {
            get { return true; }
        }

        public virtual AnimationState AnimationState
        {
            get { return AnimationState.Idle; }
        }

        public virtual int FacingDirection
        {
            get { return 0; }
        }

        public virtual EntityController Init(Entity entity)
        {
            this.entity = entity;
            return this;
        }


        /// <summary>
        /// On this method, the Controller MUST use the entity method "AddVelocity" or "SetVelocity" to apply any movement to the 
        /// game object. It will use the resulting velocity to apply the needed motion itself. If collisions are wanted, the resulting
        /// movement will be calculated through them, otherwise if "collisions = false", the velocity will be directly applied to the transform.
        /// </summary>
        public virtual void DoMove()
        {

        }

        /// <summary>
        /// Use this to return wether or not this controller is wanting to take total control over the
        /// process and other controllers should not interrupt.
        /// </summary>
        public virtual bool WantsControl
        {
            get { return false; }
        }

        /// <summary>
        /// Use this to return wether or not this controller is wanting to take total control over the
        /// process and other controllers should not interrupt.
        /// </summary>
        public virtual bool WantsTotalControl
        {
            get { return false; }
        }

        /// <summary>
        /// Use this to return wether or not the swim controller should stop hands to swim.
        /// </summary>
        public virtual bool AllowFreeMovement
        {
            get { return false; }
        }

        /// <summary>
        /// Called when this controller stops being the active controller of the entity.
        /// </summary>
        public virtual void OnLoseControl()
        {

        }

        /// <summary>
        /// Use this to return wether the hit animation is an animation that expires, meaning it will go back
        /// to idle eventually. This allows the change of animation even if one is running.
        /// </summary>
        public virtual bool AnimationExpires
        {
            get { return false; }
        }

        /// <summary>
        /// Use this to return wether or not another controller (eg dmg) should stop this controller's activity.
        /// </summary>
        public virtual bool Stop()
        {
            return false;
        }

        /// <summary>
        /// Use this to force stop a controller when a Attack controller is trying to start but this
        /// id WantsControl or WantsTotalControl
        /// </summary>
        public virtual void ForceStop()
        {

        }

        /// <summary>
        /// Use this if your controller needs to take care of grounded / jumping
        /// </summary>
        public virtual bool Grounded
        {
            get { return false; }
        }

        /// <summary>
        /// Use this if your controller needs to take care of crouching, this is basically the collider and trigger 
        /// box change only. You must set your velocity, but the end results is in the Collision component, where the
        /// necessary cast lenght are changed.
        /// </summary>
        public virtual bool Crouching
        {
            get { return false; }
        }
        /// <summary>
        /// Tells wether the entity wants even if not in use to have the internal update called.
        /// </summary>
        public virtual bool WantsInternalUpdate
        {
            get { return false; }
        }

        public virtual void InternalUpdate()
        {

        }
    }
}
