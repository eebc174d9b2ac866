/*
 * Event data holding a damage amount and an integer damage side. The parameterless constructor
 * starts both at zero, and UpdateEventArgs overwrites them so an instance can be reused.
 */
using System;

public class DeathEventArgs : EventArgs
{
    public DeathEventArgs()
    {
        this.DamageAmount = 0;
        this.DamageSide = 0;
    }

    public DeathEventArgs(float damageAmount, int damageSide)
    {
        this.DamageAmount = damageAmount;
        this.DamageSide = damageSide;
    }

    public float DamageAmount { get; private set; }

    public int DamageSide { get; private set; }

    public void UpdateEventArgs(float damageAmount, int damageSide)
    {
        this.DamageAmount = damageAmount;
        this.DamageSide = damageSide;
    }
}
