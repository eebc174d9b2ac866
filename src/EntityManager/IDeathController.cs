namespace EntityManager
{
    public interface IDeathController
    {
        /// <summary>
        /// Called once when the entity dies, after this controller became the active one.
        /// </summary>
        void Die();
    }
}
