// The weather of the region (GameManager.Weather); Sunny is the default
public enum Weather
{
    Sunny,
    Rainy
}
