/*
 * Three hit types, Both, Mob and Player, in the EntityManager namespace.
 */
namespace EntityManager
{
    public enum HitType
    {
        Both,
        Mob,
        Player
    }
}
