/// <summary>
/// Effects a consumable can have: Heal or HealFood.
/// </summary>
public enum ConsumableEffect
{
    Heal,
    HealFood
}
