/// <summary>
/// Five handle kinds; BareHands is first, so it is the default value.
/// </summary>
public enum WeaponHandle
{
    BareHands,
    OneHanded,
    TwoHanded,
    Bow,
    Spear
}
