// Weapon class: picks the hand handle and the animation set
public enum WeaponType
{
    Sword,
    Hammer,
    Spear,
    GreatSword,
    GreatHammer,
    Bow
}
