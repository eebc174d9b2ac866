// Classifies items for the craft window tabs; None means "no filter"
public enum Category
{
    None,
    All,
    Weapon,
    Armor,
    Construction
}
