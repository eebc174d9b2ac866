namespace EntityManager
{
    /// <summary>
    /// Which hurt boxes a hit box may damage.
    /// </summary>
    public enum HitType
    {
        Both,
        Mob,
        Player
    }
}
