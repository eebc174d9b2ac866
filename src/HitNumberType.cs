/// <summary>
/// The names are the states of the damage popup animator.
/// </summary>
public enum HitNumberType
{
    Player,
    Enemy
}
