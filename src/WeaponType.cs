/// <summary>
/// Kinds of weapon stored in Weapon.weaponType.
/// </summary>
public enum WeaponType
{
    Sword,
    Hammer,
    Spear,
    GreatSword,
    GreatHammer,
    Bow
}
