/*
 * Crouch contract: reports whether crouching is wanted and performs it.
 */
namespace EntityManager
{
    public interface ICrouchController
    {
        bool WantsCrouch { get; }

        void Crouch();
    }
}
