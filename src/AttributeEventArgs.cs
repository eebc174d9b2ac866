/*
 * Event data for an attribute change, carrying an integer amount and optionally a percentage. The
 * UpdateArgs overloads overwrite these so one instance can be reused across raises.
 */
using System;

public class AttributeEventArgs : EventArgs
{
    public AttributeEventArgs(int amount)
    {
        Amount = amount;
    }

    public AttributeEventArgs(int amount, float percentage)
    {
        this.Amount = amount;
        this.Percentage = percentage;
    }

    public int Amount { get; private set; }

    public float Percentage { get; private set; }

    /// <summary>
    /// Leaves Percentage at whatever value it already held.
    /// </summary>
    public void UpdateArgs(int amount)
    {
        Amount = amount;
    }

    public void UpdateArgs(int amount, float percentage)
    {
        this.Amount = amount;
        this.Percentage = percentage;
    }
}
