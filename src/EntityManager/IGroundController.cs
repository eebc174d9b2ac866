namespace EntityManager
{
    /// <summary>
    /// The default controller, walking on the ground. Used whenever nothing else wants control.
    /// </summary>
    public interface IGroundController
    {
    }
}
