namespace EntityManager
{
    public interface ICustomController
    {
        // If true the controller is checked before the others, even when the active one wants control
        bool CanStopOtherMovement { get; }

        bool WantsAction { get; }

        void Action();
    }
}
