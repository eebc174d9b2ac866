/*
 * Event data carrying a Collider2D, with UpdateArgs to refill one reused instance.
 */
using System;
using UnityEngine;

public class HitEventArgs : EventArgs
{
    public HitEventArgs(Collider2D collider)
    {
        Collider = collider;
    }

    public Collider2D Collider { get; private set; }

    public void UpdateArgs(Collider2D collider)
    {
        Collider = collider;
    }
}
