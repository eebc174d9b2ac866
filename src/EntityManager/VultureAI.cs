/*
 * Runs a vulture through an endless cycle: flying one random way for 3 to 8 seconds, dropping
 * until grounded, then pecking 1 to 3 times. While it flies, vertical input keeps it within one
 * unit of flyHeight above the ground beneath it. Damage cancels the cycle for a 4-second flight
 * away from the attacker, after which the cycle starts over.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    // A vulture: flies about (FlyController), lands to peck at the ground (PeckingController), flees who hurts it.
    public class VultureAI : BaseMobAI
    {
        [Tooltip("Height over the ground, in units, the vulture keeps while flying.")]
        public float flyHeight = 5f;

        private bool peck;

        void Start()
        {
            this.entity.Damaged += this.OnDamaged;
            this.entity.Death += this.OnDeath;
            StartCoroutine(this.FSM());
        }

        private void ResetInputs()
        {
            this.x = 0;
            this.y = 0;
            peck = false;
        }

        IEnumerator FSM()
        {
            while (true)
            {
                yield return StartCoroutine(Fly(Random.value < 0.5f ? -1 : 1, Random.Range(3f, 8f)));
                yield return StartCoroutine(Land());
                yield return StartCoroutine(Peck());
            }
        }

        private IEnumerator Fly(int direction, float time)
        {
            x = direction;
            time += Time.time;
            while (Time.time < time)
            {
                float height = HeightOverGround();
                // With flyHeight 5, below 4 units it climbs, above 6 it descends, and in between
                // it holds level.
                y = height < flyHeight - 1f ? 1 : (height > flyHeight + 1f ? -1 : 0);
                yield return null;
            }
        }

        private IEnumerator Land()
        {
            x = 0;
            y = -1;
            while (!entity.Grounded)
            {
                yield return null;
            }
            y = 0;
        }

        private IEnumerator Peck()
        {
            // Integer Random.Range(1, 4) gives 1, 2 or 3 pecks, each holding the Pecking key for
            // one second.
            for (int i = Random.Range(1, 4); i > 0; i--)
            {
                peck = true;
                yield return new WaitForSeconds(1f);
                peck = false;
                yield return new WaitForSeconds(Random.Range(0.5f, 2f));
            }
        }

        // The free cells under its feet (at most 20), in units
        private float HeightOverGround()
        {
            Vector2i cell = Planet.Instance.GetPlanetCoordinates(transform.position);
            int free = 0;
            // Counts air blocks straight down from the cell below the vulture, capped at 20.
            // Blocks are half a unit, so 8 free cells give 4 units.
            while (free < 20 && Planet.Instance.GetBlock(cell.x, cell.y - free - 1) == BlockID.Air)
            {
                free++;
            }
            return free * 0.5f;
        }

        private IEnumerator Flee(int direction)
        {
            yield return StartCoroutine(Fly(direction, 4f));
            // After fleeing, a fresh FSM takes over inside this coroutine and loops for good.
            yield return StartCoroutine(this.FSM());
        }

        private void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            Entity from = args.DamageInfo.Entity;
            ResetInputs();
            StopAllCoroutines();
            // Flies left when the attacker is to its right; otherwise it flies right, including
            // when the attacker is unknown.
            StartCoroutine(Flee(from != null && from.transform.position.x > transform.position.x ? -1 : 1));
        }

        private void OnDeath(object sender, DamageInfoEventArgs args)
        {
            ResetInputs();
            StopAllCoroutines();
        }

        /// <summary>
        /// Pecking is the only key this AI ever presses.
        /// </summary>
        public override bool GetKey(string key)
        {
            return key == "Pecking" && peck;
        }
    }
}
