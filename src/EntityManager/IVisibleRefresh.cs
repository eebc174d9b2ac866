/*
 * One-method contract: implementers expose a Refresh that takes no arguments and returns nothing.
 */
namespace EntityManager
{
    public interface IVisibleRefresh
    {
        void Refresh();
    }
}
