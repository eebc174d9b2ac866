// Body slot an Armor fits
public enum ArmorType
{
    Head,
    Back,
    Chest,
    Pants
}
