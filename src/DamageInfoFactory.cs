using UnityEngine;

public static class DamageInfoFactory
{
    // Rolls the damage between minDamage and maxDamage, both included
    public static DamageInfo Create(int minDamage, int maxDamage, DamageType damageType, EntityManager.Entity entity, HitPower hitPower, SFX sound = null)
    {
        return new DamageInfo(minDamage, maxDamage, Random.Range(minDamage, maxDamage + 1), damageType, entity, hitPower, sound);
    }

    // A new hit like the given one, with its own roll
    public static DamageInfo Create(DamageInfo info)
    {
        return Create(info.MinDamage, info.MaxDamage, info.DamageType, info.Entity, info.HitPower, info.Sound);
    }
}
