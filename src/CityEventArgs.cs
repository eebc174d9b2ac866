/*
 * Event data holding one City, which UpdateArgs can refill for reuse.
 */
using System;

public class CityEventArgs : EventArgs
{
    public CityEventArgs( City city )
        {
        this.city = city;
        }

    public City city { get; private set; }

    public void UpdateArgs( City city )
        {
        this.city = city;
        }
}
