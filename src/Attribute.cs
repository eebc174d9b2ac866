/// <summary>
/// The attributes of an entity shown on the screen.
/// Note: this enum hides System.Attribute in the global namespace, attribute classes must say System.Attribute.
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
