/*
 * Describes a food or drink item. Its use is handed to ConsumableEffects with its effect and two
 * integer parameters, and it can give back another item by chance. Copy clones it through
 * CopyValues.
 */
using UnityEngine;

[System.Serializable]
public class Consumable : Item
{
    public ConsumableType type;
    public ConsumableEffect effect;
    public Item itemOnUse;
    public float itemOnUseChance;
    public Item itemOnCook;
    public float cookTime;
    public int intParam1;
    public int intParam2;
    public float floatParam1;

    public enum ConsumableType
    {
        Food,
        Drink
    }

    public bool CanUse(EntityManager.Entity entity)
    {
        return ConsumableEffects.CanUse(effect, entity);
    }

    public void Use(EntityManager.Entity entity)
    {
        ConsumableEffects.Use(effect, entity, intParam1, intParam2);
        // Random.value lies between 0 and 1, so a chance of 0.25 adds one itemOnUse on about one
        // use in four, and a chance of 0 never does; nothing is added when itemOnUse is unset.
        if (itemOnUse && Random.value < itemOnUseChance)
        {
            MenuManager.Instance.Inventory.AddItem(itemOnUse,1,true);
        }
    }

    /// <summary>
    /// Always reports All and ignores assignments.
    /// </summary>
    public override Category Category
    {
        get
        {
            return Category.All;
        }
        set
        {
        }
    }

    public override Item Copy()
    {
        Item item = ScriptableObject.CreateInstance<Consumable>();
        CopyValues(item);
        return item;
    }

    protected override void CopyValues(Item item)
    {
        base.CopyValues(item);
        Consumable consum = item as Consumable;
        consum.type = type;
        consum.effect = effect;
        consum.itemOnUse = itemOnUse;
        consum.itemOnUseChance = itemOnUseChance;
        consum.itemOnCook = itemOnCook;
        consum.cookTime = cookTime;
        consum.intParam1 = intParam1;
        consum.intParam2 = intParam2;
        consum.floatParam1 = floatParam1;
    }
}
