/// <summary>
/// Attributes of an entity; a BarMask picks one of these to show.
/// </summary>
public enum Attribute
{
    HP,
    Stamina,
    Hunger,
    Thirst,
    Attack,
    Defense
}
