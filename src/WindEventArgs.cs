/*
 * Event data pairing the current and previous WindForce, with UpdateArgs replacing both so a
 * single instance can be reused.
 */
using System;

public class WindEventArgs : EventArgs
{
    public WindEventArgs(WindForce currentWind, WindForce lastWind)
    {
        CurrentWind = currentWind;
        LastWind = lastWind;
    }

    public WindForce CurrentWind { get; private set; }

    public WindForce LastWind { get; private set; }

    public void UpdateArgs(WindForce currentWind, WindForce lastWind)
    {
        CurrentWind = currentWind;
        LastWind = lastWind;
    }
}
