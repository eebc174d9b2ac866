namespace EntityManager
{
    /// <summary>
    /// Components that only need to refresh while their entity is visible on screen.
    /// </summary>
    public interface IVisibleRefresh
    {
        void Refresh();
    }
}
