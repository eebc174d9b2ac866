namespace EntityManager
{
    public interface IDamageController
    {
        // Whether the damage already taken should interrupt the entity
        bool WantsHurt(DamageInfo info);

        void Hurt(DamageInfo info);
    }
}
