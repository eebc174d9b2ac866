namespace EntityManager
{
    public interface IDeathController
    {
        // Called once when the entity dies, after this controller became the active one
        void Die();
    }
}
