/*
 * Drives a bear with coroutines through three states: wandering by day, sleeping at night, and
 * attacking a target. FSM loops forever, clearing inputs and then running the current state's
 * coroutine until it returns; each state coroutine leaves once currentState changes. Being
 * damaged, or seeing the player when agressiveNature is set, stops all coroutines and runs
 * BecomeAgressive. That method plays a short build-up and then restarts FSM. The entity reads the
 * resulting inputs through the axes, RunButton, and the Jump, Stand, Preparation and Attack keys.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public class BearAI : BaseMobAI
    {
        public enum State
        {
            Wander,
            Sleeping,
            Agressive
        }

        [Tooltip("Horizontal distance to the target from where the bear attacks.")]
        public float attackDistance = 2f;
        [Tooltip("Time between two attacks.")]
        public float attackCooldown = 1.5f;
        [Tooltip("Distance at which the bear gives up its target.")]
        public float loseTargetDistance = 30f;

        public SFX normalSound, angrySound;

        private bool jump;
        private bool run;
        private bool stand;
        private bool preparation;
        private bool attack;

        private State currentState;

        public State CurrentState { get { return currentState; } }

        void Start()
        {
            // Night is before hour 6 or after hour 20, so a bear spawned at hour 22 starts asleep.
            currentState = IsNight() ? State.Sleeping : State.Wander;

            StartCoroutine(this.FSM());

            this.entity.Damaged += this.OnDamaged;
            this.entity.Death += this.OnDeath;
            // vision comes from GetComponentInChildren in BaseMobAI.Awake and may be absent, so
            // the player sighting is only hooked when it exists.
            if (this.vision != null)
            {
                this.vision.PlayerOnSight += this.WhenSeePlayer;
            }
        }

        private bool IsNight()
        {
            float hour = GameManager.Instance.Hour;
            return hour < 6 || hour > 20;
        }

        private void ResetInputs()
        {
            this.x = 0;
            this.y = 0;
            jump = false;
            run = false;
            stand = false;
            preparation = false;
            attack = false;
        }

        IEnumerator FSM()
        {
            while (true)
            {
                // Each state begins from neutral inputs, so a held direction or key from the
                // previous state does not carry over.
                ResetInputs();

                switch (currentState)
                {
                    case State.Wander:
                        yield return StartCoroutine(Wander());
                        break;
                    case State.Sleeping:
                        yield return StartCoroutine(Sleeping());
                        break;
                    case State.Agressive:
                        yield return StartCoroutine(Agressive());
                        break;
                }
            }
        }

        private IEnumerator Wander()
        {
            yield return new WaitForSeconds(2f);
            while (currentState == State.Wander)
            {
                if (IsNight())
                {
                    currentState = State.Sleeping;
                    yield break;
                }

                // About 70% of rounds walk one way for 2 to 10 seconds. The walk is checked every
                // half second, so a state change cuts it short. The other rounds stand, with an
                // optional sound, for 2 to 4 seconds.
                if (Random.value > 0.3f)//Movement
                {
                    float time = Time.time + Random.Range(2f, 10f);
                    x = Random.value < 0.5f ? -1 : 1;
                    while (Time.time < time && currentState == State.Wander)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }
                    x = 0;
                }
                else//Stands up to look around
                {
                    stand = true;
                    if (normalSound)
                    {
                        AudioManager.Instance.Spawn(normalSound, transform).Play();
                    }
                    yield return new WaitForSeconds(Random.Range(2f, 4f));
                    stand = false;
                }
                // Integer overload of Random.Range: the pause is 2 to 5 whole seconds, since the
                // upper bound is excluded.
                yield return new WaitForSeconds(Random.Range(2, 6));
            }
        }

        private IEnumerator Sleeping()
        {
            while (currentState == State.Sleeping)
            {
                // Vertical -1 is held while asleep. Night is rechecked only every 10 seconds, so
                // waking can lag by up to that long.
                this.y = -1;
                yield return new WaitForSeconds(10);
                if (!IsNight())
                {
                    currentState = State.Wander;
                }
            }
        }

        private IEnumerator Agressive()
        {
            // run stays true for the whole chase, until the inputs are next reset.
            run = true;
            while (currentState == State.Agressive)
            {
                // A target that is null, dead, or beyond loseTargetDistance sends the bear back to
                // Wander; FSM then resets the inputs.
                if (!HasTarget())
                {
                    this.Target = null;
                    currentState = State.Wander;
                    yield break;
                }

                // Signed horizontal gap; a gap of exactly 0 counts as direction 1.
                float distance = this.Target.TargetablePosition.x - this.entity.TargetablePosition.x;
                int direction = distance < 0 ? -1 : 1;

                if (Mathf.Abs(distance) < attackDistance)
                {
                    // Face the target, then strike
                    x = 0;
                    if (entity.LastFacedDirection != direction)
                    {
                        x = direction;
                        yield return null;
                        x = 0;
                    }
                    // Attack is held for a single frame, which BaseMobAI's GetKeyDown sees as a
                    // fresh press; the bear then waits attackCooldown before the next check.
                    attack = true;
                    yield return null;
                    attack = false;
                    yield return new WaitForSeconds(attackCooldown);
                }
                else
                {
                    x = direction;
                    // Jump is cleared every chase frame and set only while the check below holds.
                    // With attackDistance 2, that means the target is under 4 units away
                    // horizontally and more than 0.8 units higher.
                    jump = false;
                    // Jump up to a target above
                    if (Mathf.Abs(distance) < attackDistance * 2 && this.Target.TargetablePosition.y - this.entity.TargetablePosition.y > 0.8f)
                    {
                        jump = true;
                    }
                    yield return null;
                }
            }
        }

        private bool HasTarget()
        {
            return this.Target != null && this.Target.EntityInfo.CurrentHp > 0
                && Vector3.Distance(this.Target.TargetablePosition, this.entity.TargetablePosition) < loseTargetDistance;
        }

        // Kicks the dirt before the fight
        private IEnumerator BecomeAgressive()
        {
            // Inputs are cleared first because the caller stopped the previous coroutines
            // mid-step.
            ResetInputs();
            currentState = State.Agressive;
            // One frame of input toward the target comes before 1.25 seconds of the Preparation
            // key, which precedes the chase.
            x = this.Target.TargetablePosition.x < this.entity.TargetablePosition.x ? -1 : 1;
            yield return null;
            x = 0;
            if (angrySound)
            {
                AudioManager.Instance.Spawn(angrySound, transform).Play();
            }
            preparation = true;
            yield return new WaitForSeconds(1.25f);
            preparation = false;
            // FSM now runs as a child of this coroutine and never returns; currentState is already
            // Agressive, so it goes straight to the chase.
            yield return StartCoroutine(this.FSM());
        }

        private void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            // The attacker becomes the target even while the bear is already aggressive, so it
            // switches to whoever hit it last without restarting the build-up.
            this.Target = args.DamageInfo.Entity;
            if (currentState != State.Agressive)
            {
                StopAllCoroutines();
                StartCoroutine(BecomeAgressive());
            }
        }

        private void OnDeath(object sender, DamageInfoEventArgs args)
        {
            ResetInputs();
            // Stopping every coroutine leaves the AI frozen with neutral inputs; nothing here
            // restarts it.
            StopAllCoroutines();
        }

        void WhenSeePlayer(object sender, System.EventArgs args)
        {
            // Sightings are ignored while the bear is already aggressive or dead, so repeated
            // sightings do not restart the build-up.
            if (agressiveNature && currentState != State.Agressive && entity.EntityInfo.CurrentHp > 0)
            {
                this.Target = GameManager.Instance.player.Entity;
                StopAllCoroutines();
                StartCoroutine(BecomeAgressive());
            }
        }

        public override bool RunButton { get { return run; } }

        /// <summary>
        /// Maps the key names the entity asks for onto the flags the state coroutines set; unknown
        /// names read false.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Jump":
                    return jump;
                case "Stand":
                    return stand;
                case "Preparation":
                    return preparation;
                case "Attack":
                    return attack;
                default:
                    return false;
            }
        }
    }
}
