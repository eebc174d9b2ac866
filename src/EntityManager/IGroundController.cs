/*
 * An interface with no members, so implementing it only tags a type.
 */
namespace EntityManager
{
    public interface IGroundController
    {
    }
}
