/*
 * Event data wrapping a DamageInfo. UpdateArgs is virtual and the setter protected, so subclasses
 * can extend how it is refilled.
 */
using System;

public class DamageInfoEventArgs : EventArgs
{
    public DamageInfoEventArgs()
    {
    }

    public DamageInfoEventArgs(DamageInfo damageInfo)
    {
        this.DamageInfo = damageInfo;
    }

    public DamageInfo DamageInfo { get; protected set; }

    public virtual void UpdateArgs(DamageInfo damageInfo)
    {
        this.DamageInfo = damageInfo;
    }

    /// <summary>
    /// Formats the damage value followed by its damage type, both read from the wrapped DamageInfo.
    /// </summary>
    public override string ToString()
    {
        return string.Format("DamageInfo - {0} {1}", this.DamageInfo.Damage, this.DamageInfo.DamageType);
    }
}
