/// <summary>
/// How a projectile flies: in a straight line, or along a path under gravity.
/// </summary>
public enum ProjectileType
{
    Linear,
    Gravity
}
