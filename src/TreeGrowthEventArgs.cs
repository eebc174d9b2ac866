/*
 * Event data holding an integer growth value, which UpdateArgs can refill for reuse.
 */
using System;

public class TreeGrowthEventArgs : EventArgs
{
    public TreeGrowthEventArgs(int growth)
    {
        Growth = growth;
    }

    public int Growth { get; private set; }

    public void UpdateArgs(int growth)
    {
        Growth = growth;
    }
}
