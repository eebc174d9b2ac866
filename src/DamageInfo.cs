using UnityEngine;

public class DamageInfo
{
    public DamageInfo(int minDamage, int maxDamage, int damage, DamageType damageType, EntityManager.Entity entity, HitPower hitPower, SFX sound)
    {
        MinDamage = minDamage;
        MaxDamage = maxDamage;
        Damage = damage;
        DamageType = damageType;
        Entity = entity;
        HitPower = hitPower;
        Sound = sound;
    }

    public int MinDamage { get; private set; }

    public int MaxDamage { get; private set; }

    // Rolled, before the defense of the one hit
    public int Damage { get; private set; }

    public DamageType DamageType { get; private set; }

    public EntityManager.Entity Entity { get; private set; }

    public HitPower HitPower { get; private set; }

    // Sign of the direction from the attacker to the one hit, per axis
    public Vector2 Direction { get; set; }

    public SFX Sound { get; private set; }
}
