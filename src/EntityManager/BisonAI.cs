/*
 * Drives a bison-like mob by writing movement and action inputs (x, y, run, jump and named keys)
 * that the BaseMobAI base reads through RunButton and GetKey. One FSM coroutine runs one state
 * coroutine at a time. Each state coroutine returns once it has changed currentState, and FSM then
 * clears the inputs and starts the next. A second coroutine, IncreaseSleepiness, raises the shared
 * sleepiness counter every 10 seconds; Wander turns to sleep-seeking once it passes 70, and
 * Sleeping lowers it again. Damage, death and hitbox events from Start's subscriptions can stop
 * both coroutines and restart them in the Agressive state.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public class BisonAI : BaseMobAI
    {
        /// <summary>
        /// Offset from the bison's position to the tile probed for grass. Its x is re-signed on
        /// every probe from the facing direction, so the inspector value is kept in grassCheckerX.
        /// </summary>
        [UnityEngine.HideInInspector]
        public Vector3 grassChecker;
        public bool isAgressive { get { return currentState == State.Agressive; } }

        private enum State
        {
            Wander,
            SearchPlaceToSleep,
            Sleeping,
            Agressive
        }
        private float grassCheckerX;
        public HitBox hitbox;
        public int minAtkDmg, maxAtkDmg;
        public HitPower hitPower;

        public SFX normalSound, attackSound;

        private bool jump;
        private bool run;
        private bool grazing;
        private bool preparation;
        private bool hit;

        private int sleepiness;
        private float time;
        private State currentState;
        /// <summary>
        /// Picks the starting sleepiness from the game hour. At night (before 6 or after 20) it is
        /// 70 with 80% chance, else 0. Since the sleep check is strictly above 70, even the 70 case
        /// starts in Wander. By day it is 0 with 80% chance, else 60..79, and then it is raised by
        /// one, giving 1 or 61..80; 71..80 starts in SearchPlaceToSleep. The player-sighting
        /// handler is only subscribed on the daytime path.
        /// </summary>
        void Start()
        {
            grassCheckerX = grassChecker.x;

            float hour = GameManager.Instance.Hour;
            float chance = Random.value;
            if (hour < 6 || hour > 20)
            {
               if(chance < 0.8f)
               {
                  sleepiness = 70;
               }
               else
               {
                    sleepiness = 0;
               }
            }
            else
            {
                if (chance < 0.8f)
                {
                    sleepiness = 0;
                }
                else
                {
                    sleepiness = Random.Range(60, 80);
                }
                sleepiness++;
                this.vision.PlayerOnSight += this.WhenSeePlayer;
            }

            // WhenSeePlayer acts only when agressiveNature is true, so with this value, sighting
            // the player never starts an attack on its own.
            agressiveNature = false;
            
            currentState = sleepiness > 70 ? State.SearchPlaceToSleep : State.Wander;

            StartCoroutine(this.FSM());
            StartCoroutine(this.IncreaseSleepiness());

            this.entity.Damaged += this.OnDamaged;
            this.entity.Death += this.OnDeath;
            hitbox.Hit += this.OnHit;
        }

        /// <summary>
        /// Clears every input flag so that no movement or action carries over from the previous
        /// state. FSM calls it before each state starts, and OnDeath calls it too.
        /// </summary>
        private void ResetInputs()
        {
            this.x = 0;
            this.y = 0;
            jump = false;
            run = false;

            grazing = false;
            preparation = false;
            hit = false;
        }

        /// <summary>
        /// Runs forever. Each pass waits for the current state's coroutine to finish, and that only
        /// happens after the coroutine has set a new currentState.
        /// </summary>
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
                    case State.SearchPlaceToSleep:
                        yield return StartCoroutine(SearchPlaceToSleep());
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

        /// <summary>
        /// Loops through rounds of walking, optional grazing and a call. At the start of each round
        /// it hands over to SearchPlaceToSleep if sleepiness exceeds 70. Because of the 2-second
        /// pause before the first check, a state change made elsewhere is noticed no sooner than
        /// that.
        /// </summary>
        private IEnumerator Wander()
        {
            yield return new WaitForSeconds(2f);
            while (currentState == State.Wander)
            {
                if(sleepiness > 70)
                {
                    currentState = State.SearchPlaceToSleep;
                    yield break;
                }

                float random = Random.value;
                // 80% of rounds walk. The base walk lasts 1–12 s, and 15% of walks add 6–14 s
                // more, so the longest is just under 26 s. The deadline is polled every half
                // second.
                if (random > 0.2f)//Movement
                {
                    time = Time.time + Random.Range(1f, 12f);
                    if (Random.value < 0.15f)
                    {
                        time += Random.Range(6f, 14f);
                    }
                    if (Random.value < 0.50f)
                    {
                        x = -1;
                        while(Time.time < time)
                        {
                            yield return new WaitForSeconds(0.5f);
                        }
                    }
                    else
                    {
                        x = 1;
                        while (Time.time < time)
                        {
                            yield return new WaitForSeconds(0.5f);
                        }
                    }
                    x = 0;
                }
                random = Random.value;
                // 70% of rounds probe the tile in front. The stored offset is mirrored by
                // LastFacedDirection and multiplied by -1. If no chunk is found, the probe does
                // nothing.
                if (random < 0.7f)
                {
                    grassChecker.x = entity.LastFacedDirection * grassCheckerX * -1;
                    ChunkBlock cb = Planet.Instance.GetChunkBlock(this.transform.position + grassChecker);
                    if (cb.chunk && cb.chunk.GetCoverage(cb.x, cb.y) == TileType.Grass)
                    {
                        // While set, GetKey("Grazing") returns true for 5.4 s, long enough for the
                        // base class to play a grazing action.
                        grazing = true;
                        AudioManager.Instance.Spawn(normalSound, transform).Play();
                        yield return new WaitForSeconds(5.4f);
                        grazing = false;
                    }
                }
                AudioManager.Instance.Spawn(normalSound, transform).PlayDelayed(Random.Range(0f,2f));
                // The int overload of Random.Range excludes the maximum, so the pause is a whole 3
                // to 9 seconds.
                yield return new WaitForSeconds(Random.Range(3,10));
            }
            
        }

        /// <summary>
        /// Walks in a random direction and, every 0.2 s, samples six points 0.1 below the position:
        /// x−0.25, x−0.75, x−1.25, x+0.25, x+0.75 and x+1.25. Only when all six have a block id
        /// above zero does it switch to Sleeping.
        /// </summary>
        private IEnumerator SearchPlaceToSleep()
        {
            if(Random.value < 0.5f)
            {
                this.x = -1;
            }
            else
            {
                this.x = 1;
            }
            while (currentState == State.SearchPlaceToSleep)
            {
                // This local x shadows the movement field this.x. The x = 0 inside the nested
                // checks therefore changes only the sample coordinate, and walking stops because
                // FSM calls ResetInputs before Sleeping starts.
                float x = this.transform.position.x - 0.25f;
                float y = this.transform.position.y - 0.1f;
                ChunkBlock cb = Planet.Instance.GetChunkBlock(new Vector3(x, y));
                if (cb.chunk && cb.chunk.GetBlock(cb.x, cb.y) > 0)
                {
                    x = x - 0.5f;
                    cb = Planet.Instance.GetChunkBlock(new Vector3(x, y));
                    if (cb.chunk && cb.chunk.GetBlock(cb.x,cb.y) > 0)
                    {
                        x = x - 0.5f;
                        cb = Planet.Instance.GetChunkBlock(new Vector3(x, y));
                        if (cb.chunk && cb.chunk.GetBlock(cb.x, cb.y) > 0)
                        {
                            x = this.transform.position.x + 0.25f;
                            cb = Planet.Instance.GetChunkBlock(new Vector3(x, y));
                            if (cb.chunk && cb.chunk.GetBlock(cb.x, cb.y) > 0)
                            {
                                x = x + 0.5f;
                                cb = Planet.Instance.GetChunkBlock(new Vector3(x, y));
                                if (cb.chunk && cb.chunk.GetBlock(cb.x, cb.y) > 0)
                                {
                                    x = x + 0.5f;
                                    cb = Planet.Instance.GetChunkBlock(new Vector3(x, y));
                                    if (cb.chunk && cb.chunk.GetBlock(cb.x, cb.y) > 0)//With cover
                                    {
                                        x = 0;
                                        currentState = State.Sleeping;
                                    }
                                }
                            }
                        }
                    }
                }
                
                // Once the bison is asleep, the wait is skipped so the loop exits at once and FSM
                // can start Sleeping in the same frame.
                if (currentState == State.SearchPlaceToSleep)
                {
                    yield return new WaitForSeconds(0.2f);
                }
            }
            

        }

        /// <summary>
        /// Holds the down input and lowers sleepiness by 10 every 10 s until it reaches a random
        /// int threshold of 0..29. IncreaseSleepiness keeps adding on its own 10-second tick, by 1
        /// during the day or 10 at night, so the net fall per tick is about 9 by day and about 0 at
        /// night.
        /// </summary>
        private IEnumerator Sleeping()
        {
            int sleepinessToWakeUp = Random.Range(0, 30);
            while (currentState == State.Sleeping)
            {
                // This is set again on every pass because nothing else in this state holds y at
                // -1.
                this.y = -1;
                yield return new WaitForSeconds(10);
                sleepiness-= 10;
                if(sleepiness <= sleepinessToWakeUp)
                {
                    currentState = State.Wander;
                }
            }
        }

        /// <summary>
        /// Repeats charge cycles while a Target exists, and falls back to Wander once Target
        /// becomes null. Each cycle faces the target, sets preparation for 1.25 s, then runs with
        /// the hitbox armed, ends the charge, and rests 1 s.
        /// </summary>
        private IEnumerator Agressive()
        {
            while (currentState == State.Agressive)
            {
                if (this.Target != null)
                {
                    this.x = this.Target.TargetablePosition.x < this.entity.TargetablePosition.x ? -1 : 1;
                    preparation = true;
                    yield return new WaitForSeconds(1.25f);
                    preparation = false;
                    AudioManager.Instance.Spawn(attackSound, transform).Play();
                    run = true;
                    hitbox.Activate(DamageInfoFactory.Create(minAtkDmg, maxAtkDmg, DamageType.Physical, entity, hitPower));
                    x = Target.TargetablePosition.x < this.entity.TargetablePosition.x ? -1 : 1;
                    // Both side markers start equal to x, so only the 1-second timer decides
                    // whether the loop runs at first. After that second, the charge continues
                    // until the target is on the other side of the bison (it has been overrun) or
                    // OnHit reports a hit.
                    float minTimer = Time.time + 1f;
                    float xTarget = x;
                    float xEntity = x;
                    // A 30% chance per charge to hop. The jump is pressed only while the target is
                    // within 2.5 horizontally and more than 0.8 higher, and it is cleared every
                    // frame, so it stays on only while those conditions hold.
                    bool willJump = Random.value < 0.30f;
                    while (xEntity == xTarget || Time.time < minTimer)
                    {
                       
                        yield return null;
                        jump = false;
                        xEntity = Target.TargetablePosition.x < this.entity.TargetablePosition.x ? -1 : 1;
                        if (willJump)
                        {
                            if (Mathf.Abs(Target.TargetablePosition.x - this.entity.TargetablePosition.x) < 2.5f)
                            {
                                if((Target.TargetablePosition.y - this.entity.TargetablePosition.y) > 0.8f)
                                {
                                    jump = true;
                                }
                            }
                        }
                        if (hit)
                        {
                            hit = false;
                            break;
                        }
                    }
                    // Clears the charge inputs and disarms the hitbox before the rest. Without
                    // this, the hitbox would stay active during the pause.
                    run = false;
                    jump = false;
                    x = 0;
                    hitbox.Deactivate();
                    yield return new WaitForSeconds(1f);
                }
                else
                {
                    currentState = State.Wander;
                }
            }
        }

        /// <summary>
        /// Every 10 s it adds 10 between hour 20 and hour 4, and 1 at other times, then clamps to
        /// 0..100. It runs alongside FSM for the bison's whole life, and OnDamaged restarts it
        /// after StopAllCoroutines.
        /// </summary>
        private IEnumerator IncreaseSleepiness()
        {
            while (true)
            {
                yield return new WaitForSeconds(10);
                float hour = GameManager.Instance.Hour;
                if(hour < 4 || hour > 20)
                {
                    sleepiness += 10;
                }
                else
                {
                    sleepiness++;
                }
                sleepiness = Mathf.Clamp(sleepiness, 0, 100);
            }
        }
        /// <summary>
        /// Retargets to the attacker on every hit. Only the first hit outside Agressive restarts
        /// the coroutines: StopAllCoroutines also ends the sleep counter, so it is started again
        /// here.
        /// </summary>
        private void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            Target = args.DamageInfo.Entity;
            if (currentState != State.Agressive)
            {
                currentState = State.Agressive;
                StopAllCoroutines();
                StartCoroutine(this.FSM());
                StartCoroutine(this.IncreaseSleepiness());
            }
        }

        /// <summary>
        /// Stops all behaviour and disarms the hitbox so that a charge in progress cannot deal
        /// damage after death.
        /// </summary>
        private void OnDeath(object sender, DamageInfoEventArgs args)
        {
            ResetInputs();
            StopAllCoroutines();
            hitbox.Deactivate();
        }
        /// <summary>
        /// Unlike OnDamaged, this does not restart FSM. The running state coroutine sees Agressive
        /// at its next loop check and returns.
        /// </summary>
        void WhenSeePlayer(object sender, System.EventArgs args)
        {
            if (agressiveNature)
            {

                Target = GameManager.Instance.player.Entity;
                currentState = State.Agressive;
            }
        }
        /// <summary>
        /// Raised by the hitbox. The charge loop consumes the flag and ends the charge early.
        /// </summary>
        void OnHit(object sender, System.EventArgs args)
        {
            hit = true;
        }

        public override bool RunButton { get { return run; } }

        /// <summary>
        /// Maps the key names that the base class asks for onto this AI's flags. Any other name
        /// reads as not pressed.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Jump":
                    return jump;
                case "Grazing":
                    return grazing;
                case "Preparation":
                    return preparation;
                default:
                    return false;
            }


        }


    }
}
