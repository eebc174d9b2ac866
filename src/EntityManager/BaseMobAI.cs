/*
 * Base input source for creatures: instead of reading devices, subclasses set the x and y axes and
 * answer GetKey. From those answers this class derives key-down and key-up edges. Each key queried
 * through GetKeyDown or GetKeyUp is registered, and Update stores its GetKey value every frame so
 * the next query compares against the previous frame. Run and hand buttons report false unless a
 * subclass overrides them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
    public abstract class BaseMobAI : BaseInput
    {
        // Horizontal and vertical axes, -1 to 1
        protected float x, y;

        [Tooltip("Check this if the creature attacks the player on sight.")]
        public bool agressiveNature;

        protected Vision vision;

        private bool runAsDefault;

        // The value of each key asked with GetKeyDown/GetKeyUp in the previous frame
        private readonly Dictionary<string, bool> lastKeys = new Dictionary<string, bool>();
        private readonly List<string> keys = new List<string>();

        // The entity this creature is after
        public Entity Target { get; set; }

        protected virtual void Awake()
        {
            entity = GetComponent<Entity>();
            vision = GetComponentInChildren<Vision>();
        }

        // Runs before the AI's coroutines and the entity's LateUpdate: keeps the keys of the previous frame
        protected virtual void Update()
        {
            for (int i = 0; i < keys.Count; i++)
            {
                lastKeys[keys[i]] = GetKey(keys[i]);
            }
        }

        /// <summary>
        /// The first query for a key registers it with a previous value of false, so a key already
        /// held at that first check reports as just pressed.
        /// </summary>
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
            // Math.Sign turns the analog axis into -1, 0 or 1; for example, 0.3 becomes 1.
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
