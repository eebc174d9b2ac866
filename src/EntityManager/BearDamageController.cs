/*
 * Decides whether a hit interrupts the bear. It never does during an immunity window set by
 * AddImmunity, does by chance for weak hits when the bear is not attacking and is off cooldown,
 * and does for every strong hit.
 */
using System;
using EntityManager;
using UnityEngine;

namespace EntityManager
{
    public class BearDamageController : DamageController
    {
        private float immunityTime;
        public override bool WantsHurt(DamageInfo info)
        {
            if (immunityTime > Time.time) return false;
            // Random.value lies in [0, 1], so hurtWeakPorcentage 0.25 lets about a quarter of
            // qualifying hits through.
            if (hurtWeakAttacks && !entity.IsAttacking() && Time.time > weakCooldownTimer && UnityEngine.Random.value <= hurtWeakPorcentage)
            {
                return true;
            }
            else if (info.HitPower == HitPower.Strong)
            {
                return true;
            }
            return false;
        }

        public void AddImmunity(float time)
        {
            immunityTime = Time.time + time;
        }
    }
}
