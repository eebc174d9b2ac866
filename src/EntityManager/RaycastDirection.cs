/*
 * Four axis directions, in the order down, up, right, left.
 */
namespace EntityManager
{
    public enum RaycastDirection
    {
        Down,
        Up,
        Right,
        Left
    }
}
