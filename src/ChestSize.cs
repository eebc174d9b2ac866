// The value is the number of slots of the chest (and of its window); chests save that many records
public enum ChestSize
{
    Tiny = 10,
    Small = 20,
    Medium = 30,
    Large = 40,
    ExtraLarge = 50
}
