/*
 * Event data holding a grounded flag, which UpdateArgs can refill so one instance is reused.
 */
using System;

public class GroundedEventArgs : EventArgs
{
    public GroundedEventArgs(bool grounded)
    {
        Grounded = grounded;
    }

    public bool Grounded { get; private set; }

    public void UpdateArgs(bool grounded)
    {
        Grounded = grounded;
    }
}
