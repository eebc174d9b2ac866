/*
 * Event data for an animation state change, carrying the new and the previous AnimationState. Both
 * setters are protected and the update method is virtual, so subclasses can add fields and refill
 * them together.
 */
using System;

namespace EntityManager
{
    public class AnimationEventArgs : EventArgs
    {
        public AnimationEventArgs(AnimationState state, AnimationState previousState)
        {
            State = state;
            PreviousState = previousState;
        }

        public AnimationState State { get; protected set; }

        public AnimationState PreviousState { get; protected set; }

        public virtual void UpdateAnimationEventArgs(AnimationState state, AnimationState previousState)
        {
            this.State = state;
            this.PreviousState = previousState;
        }
    }
}
