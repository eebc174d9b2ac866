/*
 * Checks and applies consumable effects. Heal and HealFood are usable by any entity and other
 * effects are not. Use heals by amount1, and HealFood also adds amount2 food.
 */
using UnityEngine;

public static class ConsumableEffects
{
    public static bool CanUse(ConsumableEffect effect, EntityManager.Entity entity)
    {
        switch (effect)
        {
            case ConsumableEffect.Heal:
                return true;
            case ConsumableEffect.HealFood:
                return true;
            default:
                return false;
        }
    }

    public static void Use(ConsumableEffect effect, EntityManager.Entity entity, int amount1, int amount2 = 0)
    {
        switch (effect)
        {
            case ConsumableEffect.Heal:
                entity.EntityInfo.Heal(amount1);
                break;
            // For example, HealFood with amounts 10 and 5 heals 10 and adds 5 food.
            case ConsumableEffect.HealFood:
                entity.EntityInfo.Heal(amount1);
                entity.EntityInfo.AddFood(amount2);
                break;
        }
    }
}
