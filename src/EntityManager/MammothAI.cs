/*
 * Drives a mammoth between wandering and attacking a target, using an FSM coroutine loop with two
 * states. When aggressive, it picks a random melee attack name if the target is within
 * meleeDistance horizontally, otherwise a ranged one if within rangedDistance, and else runs
 * toward the target. The chosen name is published in currentAttack while DoAttack waits on
 * attackController's current attack to start and finish. Taking damage makes the attacker the
 * target and switches straight to Agressive, with no build-up.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public class MammothAI : BaseMobAI
    {
        private enum State
        {
            Wander,
            Agressive
        }

        /// <summary>
        /// Must be assigned, because AttackRunning reads it without a null check.
        /// </summary>
        public MammothAttackController attackController;

        [Tooltip("Names of the attacks used when the target is close.")]
        public string[] meleeAttacks;
        [Tooltip("Names of the attacks used when the target is far.")]
        public string[] rangedAttacks;
        [Tooltip("Horizontal distance to the target under which a melee attack is used.")]
        public float meleeDistance = 4f;
        [Tooltip("Distance to the target under which a ranged attack is used.")]
        public float rangedDistance = 15f;
        [Tooltip("Time between two attacks.")]
        public float attackCooldown = 2f;
        [Tooltip("Distance at which the mammoth gives up its target.")]
        public float loseTargetDistance = 35f;

        public SFX normalSound;

        // The name of the attack the mammoth wants to do now, null when none
        [HideInInspector]
        public string currentAttack;

        private bool run;

        private State currentState;

        public bool IsAgressive { get { return currentState == State.Agressive; } }

        void Start()
        {
            currentState = State.Wander;

            StartCoroutine(this.FSM());

            this.entity.Damaged += this.OnDamaged;
            this.entity.Death += this.OnDeath;
        }

        private void ResetInputs()
        {
            this.x = 0;
            this.y = 0;
            run = false;
            // ResetInputs also withdraws any pending attack name.
            currentAttack = null;
        }

        IEnumerator FSM()
        {
            while (true)
            {
                ResetInputs();

                switch (currentState)
                {
                    case State.Wander:
                        yield return StartCoroutine(Wander());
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
                // About 60% of rounds walk. Every round then plays the sound, if one is set, after
                // a random delay of 0 to 2 seconds.
                if (Random.value > 0.4f)//Movement
                {
                    float time = Time.time + Random.Range(3f, 12f);
                    x = Random.value < 0.5f ? -1 : 1;
                    // The walk lasts 3 to 12 seconds. No state check is needed here, since the
                    // only switch to Agressive from Wander stops this coroutine first.
                    while (Time.time < time)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }
                    x = 0;
                }
                if (normalSound)
                {
                    AudioManager.Instance.Spawn(normalSound, transform).PlayDelayed(Random.Range(0f, 2f));
                }
                // Integer Random.Range: 3 to 9 whole seconds pass between rounds.
                yield return new WaitForSeconds(Random.Range(3, 10));
            }
        }

        private IEnumerator Agressive()
        {
            while (currentState == State.Agressive)
            {
                if (!HasTarget())
                {
                    this.Target = null;
                    currentState = State.Wander;
                    yield break;
                }

                float distance = this.Target.TargetablePosition.x - this.entity.TargetablePosition.x;
                int direction = distance < 0 ? -1 : 1;
                string attack = null;

                // Melee uses only the horizontal gap, while ranged uses the full distance. With
                // the defaults, a target 3 units aside and 10 above gets melee, one 10 aside and 5
                // above (about 11.2 away) gets ranged, and one 16 aside gets neither.
                if (Mathf.Abs(distance) < meleeDistance)
                {
                    attack = RandomAttack(meleeAttacks);
                }
                else if (Vector3.Distance(this.Target.TargetablePosition, this.entity.TargetablePosition) < rangedDistance)
                {
                    attack = RandomAttack(rangedAttacks);
                }

                // A null attack, from being out of range or from an empty or missing list, makes
                // the mammoth run toward the target instead.
                if (attack != null)
                {
                    x = 0;
                    run = false;
                    // Face the target
                    if (entity.LastFacedDirection != direction)
                    {
                        x = direction;
                        yield return null;
                        x = 0;
                    }
                    yield return StartCoroutine(DoAttack(attack));
                    // The cooldown counts from the end of the attack, because DoAttack waits for
                    // it to finish.
                    yield return new WaitForSeconds(attackCooldown);
                }
                else
                {
                    // Get closer
                    run = true;
                    x = direction;
                    yield return null;
                }
            }
        }

        // Asks the attack controller for the attack and waits for it to end
        private IEnumerator DoAttack(string attack)
        {
            // Waits up to 2 seconds for the controller to report an attack running. If none
            // starts, the request is withdrawn and the loop moves on to the cooldown.
            currentAttack = attack;
            float timeout = Time.time + 2f;
            while (!AttackRunning && Time.time < timeout)
            {
                yield return null;
            }
            // Started (or could not start): do not ask again
            currentAttack = null;
            while (AttackRunning)
            {
                yield return null;
            }
        }

        private bool AttackRunning
        {
            // True only while the controller has a current attack whose Attacking flag is set.
            get { return attackController.CurrentMobAttack != null && attackController.CurrentMobAttack.Attacking; }
        }

        private string RandomAttack(string[] attacks)
        {
            if (attacks == null || attacks.Length == 0)
            {
                return null;
            }
            // Integer Random.Range excludes the upper bound, so any index from 0 to Length-1 can
            // come out.
            return attacks[Random.Range(0, attacks.Length)];
        }

        private bool HasTarget()
        {
            return this.Target != null && this.Target.EntityInfo.CurrentHp > 0
                && Vector3.Distance(this.Target.TargetablePosition, this.entity.TargetablePosition) < loseTargetDistance;
        }

        private void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            this.Target = args.DamageInfo.Entity;
            if (currentState != State.Agressive)
            {
                // The state is set before FSM restarts, so the new loop goes straight to
                // Agressive. While already aggressive, only the target changes.
                currentState = State.Agressive;
                StopAllCoroutines();
                StartCoroutine(this.FSM());
            }
        }

        private void OnDeath(object sender, DamageInfoEventArgs args)
        {
            ResetInputs();
            // Stopping every coroutine leaves the AI frozen with neutral inputs; nothing here
            // restarts it.
            StopAllCoroutines();
        }

        public override bool RunButton { get { return run; } }
    }
}
