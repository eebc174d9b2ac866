namespace EntityManager
{
    public interface IDamageController
    {
        /// <summary>
        /// Whether the damage already taken should interrupt the entity.
        /// </summary>
        bool WantsHurt(DamageInfo info);

        void Hurt(DamageInfo info);
    }
}
