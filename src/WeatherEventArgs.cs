/*
 * Event data pairing the current and previous Weather. UpdateArgs replaces both together so one
 * instance can be refilled and raised on each change.
 */
using System;

public class WeatherEventArgs : EventArgs
{
    public WeatherEventArgs(Weather currentWeather, Weather lastWeather)
    {
        CurrentWeather = currentWeather;
        LastWeather = lastWeather;
    }

    public Weather CurrentWeather { get; private set; }

    public Weather LastWeather { get; private set; }

    public void UpdateArgs(Weather currentWeather, Weather lastWeather)
    {
        CurrentWeather = currentWeather;
        LastWeather = lastWeather;
    }
}
