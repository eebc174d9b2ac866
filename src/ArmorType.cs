/// <summary>
/// Slots an armor piece can fill: head, back, chest and pants.
/// </summary>
public enum ArmorType
{
    Head,
    Back,
    Chest,
    Pants
}
