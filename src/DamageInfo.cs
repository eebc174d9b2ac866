using UnityEngine;

/// <summary>
/// A hit: the damage already rolled, who did it, how strong it is and where it comes from.
/// Made by the DamageInfoFactory.
/// </summary>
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

    /// <summary>
    /// The rolled damage, before the defense of the one hit.
    /// </summary>
    public int Damage { get; private set; }

    public DamageType DamageType { get; private set; }

    /// <summary>
    /// The attacker.
    /// </summary>
    public EntityManager.Entity Entity { get; private set; }

    public HitPower HitPower { get; private set; }

    /// <summary>
    /// Sign of the direction from the attacker to the one hit, per axis.
    /// </summary>
    public Vector2 Direction { get; set; }

    /// <summary>
    /// The sound of the hit.
    /// </summary>
    public SFX Sound { get; private set; }
}
