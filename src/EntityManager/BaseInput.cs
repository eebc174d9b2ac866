/*
 * Abstract input source that an entity reads from; subclasses decide where key states and axes
 * come from, and Init binds the owning entity. The digital axes are integers, which the
 * controllers here use as -1, 0 or 1 directions.
 */
using UnityEngine;

namespace EntityManager
{
    public abstract class BaseInput : MonoBehaviour
    {
        [HideInInspector]
        public Entity entity;

        public abstract bool GetKey(string key);
        public abstract bool GetKeyDown(string key);
        public abstract bool GetKeyUp(string key);

        public abstract float HorizontalAxis { get; }
        public abstract int HorizontalAxisDigital { get; }
        public abstract float VerticalAxis { get; }
        public abstract int VerticalAxisDigital { get; }

        public abstract bool RunButton { get; }

        public abstract bool MainHandButton { get; }
        public abstract bool MainHandButtonDown { get; }
        public abstract bool SecondaryHandButton { get; }
        public abstract bool RunAsDefault { get; set; }

        public virtual void Init(Entity entity)
        {
            this.entity = entity;
        }
    }
}
