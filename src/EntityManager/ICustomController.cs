namespace EntityManager
{
    public interface ICustomController
    {
        /// <summary>
        /// If true the controller is checked before the others, even when the active one wants control.
        /// </summary>
        bool CanStopOtherMovement { get; }

        bool WantsAction { get; }

        void Action();
    }
}
