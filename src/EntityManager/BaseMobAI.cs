using System;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
    /// <summary>
    /// The input of a creature: instead of keys and axes pressed by a player, the AI sets them
    /// and the same controllers move the entity.
    /// </summary>
    public abstract class BaseMobAI : BaseInput
    {
        /// <summary>
        /// Horizontal and vertical axes, -1 to 1.
        /// </summary>
        protected float x, y;

        [Tooltip("Check this if the creature attacks the player on sight.")]
        public bool agressiveNature;

        protected Vision vision;

        private bool runAsDefault;

        // The value of each key asked with GetKeyDown/GetKeyUp in the previous frame
        private readonly Dictionary<string, bool> lastKeys = new Dictionary<string, bool>();
        private readonly List<string> keys = new List<string>();

        /// <summary>
        /// The entity this creature is after.
        /// </summary>
        public Entity Target { get; set; }

        protected virtual void Awake()
        {
            entity = GetComponent<Entity>();
            vision = GetComponentInChildren<Vision>();
        }

        /// <summary>
        /// Runs before the coroutines of the AI and the LateUpdate of the entity: keeps the keys of the previous frame.
        /// </summary>
        protected virtual void Update()
        {
            for (int i = 0; i < keys.Count; i++)
            {
                lastKeys[keys[i]] = GetKey(keys[i]);
            }
        }

        private bool WasDown(string key)
        {
            bool last;
            if (!lastKeys.TryGetValue(key, out last))
            {
                keys.Add(key);
                lastKeys.Add(key, false);
            }
            return last;
        }

        public override bool GetKey(string key)
        {
            return false;
        }

        public override bool GetKeyDown(string key)
        {
            return !WasDown(key) && GetKey(key);
        }

        public override bool GetKeyUp(string key)
        {
            return WasDown(key) && !GetKey(key);
        }

        public override float HorizontalAxis
        {
            get { return x; }
        }

        public override int HorizontalAxisDigital
        {
            get { return Math.Sign(x); }
        }

        public override float VerticalAxis
        {
            get { return y; }
        }

        public override int VerticalAxisDigital
        {
            get { return Math.Sign(y); }
        }

        public override bool RunButton
        {
            get { return false; }
        }

        public override bool MainHandButton
        {
            get { return false; }
        }

        public override bool MainHandButtonDown
        {
            get { return false; }
        }

        public override bool SecondaryHandButton
        {
            get { return false; }
        }

        public override bool RunAsDefault
        {
            get { return runAsDefault; }
            set { runAsDefault = value; }
        }
    }
}
