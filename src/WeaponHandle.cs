/// <summary>
/// How the hands hold what they carry, it picks the family of animations.
/// </summary>
public enum WeaponHandle
{
    BareHands,
    OneHanded,
    TwoHanded,
    Bow,
    Spear
}
