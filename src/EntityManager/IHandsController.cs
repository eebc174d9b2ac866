namespace EntityManager
{
    public interface IHandsController
    {
        /// <summary>
        /// Actions done while another controller moves the entity (bow, placing blocks and items).
        /// </summary>
        bool WantsFreeMovement { get; }

        void DoFreeMovement();

        /// <summary>
        /// Actions that take over the movement (attacking, mining, plowing, using an item).
        /// </summary>
        bool WantsRestritiveMovement { get; }

        void DoRestritiveMovement();
    }
}
