/// <summary>
/// Five chest sizes, Tiny through ExtraLarge, each given an explicit integer value.
/// </summary>
public enum ChestSize
{
    Tiny = 10,
    Small = 20,
    Medium = 30,
    Large = 40,
    ExtraLarge = 50
}
