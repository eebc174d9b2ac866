namespace EntityManager
{
    public interface IHandsController
    {
        // Actions done while another controller moves the entity (bow, placing blocks and items)
        bool WantsFreeMovement { get; }

        void DoFreeMovement();

        // Actions that take over the movement (attacking, mining, plowing, using an item)
        bool WantsRestritiveMovement { get; }

        void DoRestritiveMovement();
    }
}
