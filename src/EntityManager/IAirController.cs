namespace EntityManager
{
    public interface IAirController
    {
        // True when the entity wants to start a jump now
        bool WantsJump { get; }

        void Jump();

        // Lets other controllers (swim) hand over the held jump button, so the jump height stays variable
        bool JumpButtonHeld { get; set; }
    }
}
