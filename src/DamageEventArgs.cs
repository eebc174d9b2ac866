/*
 * Event data holding a damage amount and an integer side. The parameterless constructor zeroes
 * both, and UpdateEventArgs overwrites them for reuse.
 */
using System;

public class DamageEventArgs : EventArgs
{
    public DamageEventArgs()
    {
        this.Amount = 0;
        this.Side = 0;
    }

    public DamageEventArgs(float amount, int side)
    {
        this.Amount = amount;
        this.Side = side;
    }

    public float Amount { get; private set; }

    public int Side { get; private set; }

    public void UpdateEventArgs(float amount, int side)
    {
        this.Amount = amount;
        this.Side = side;
    }
}
