/// <summary>
/// Two weather states; Sunny is first, so it is the default value.
/// </summary>
public enum Weather
{
    Sunny,
    Rainy
}
