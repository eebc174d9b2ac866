namespace EntityManager
{
    public interface IAirController
    {
        /// <summary>
        /// True when the entity wants to start a jump now.
        /// </summary>
        bool WantsJump { get; }

        void Jump();

        /// <summary>
        /// Lets other controllers (swim) hand over the held jump button, so the jump height stays variable.
        /// </summary>
        bool JumpButtonHeld { get; set; }
    }
}
