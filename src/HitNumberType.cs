/// <summary>
/// Two-valued enum tagging a hit number as the player's or an enemy's.
/// </summary>
public enum HitNumberType
{
    Player,
    Enemy
}
