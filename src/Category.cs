/// <summary>
/// Item categories, with None and All alongside Weapon, Armor and Construction.
/// </summary>
public enum Category
{
    None,
    All,
    Weapon,
    Armor,
    Construction
}
