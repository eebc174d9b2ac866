/*
 * Ammo item data: a projectile prefab, the ammo type, bonus damage and its damage type. Copy
 * creates a new Ammo and copies the base fields and then these.
 */
using UnityEngine;

[System.Serializable]
public class Ammo : Item
{
    public enum AmmoType
    {
        Arrow
    }

    public GameObject prefab;

    public AmmoType ammoType;

    public int damage;
    public DamageType damageType;

    /// <summary>
    /// Always reports the Weapon category, and the setter ignores any assignment.
    /// </summary>
    public override Category Category
    {
        get
        {
            return Category.Weapon;
        }
        set
        {
        }
    }

    public override Item Copy()
    {
        Item item = ScriptableObject.CreateInstance<Ammo>();
        CopyValues(item);
        return item;
    }

    protected override void CopyValues(Item item)
    {
        base.CopyValues(item);
        // Expects an Ammo instance; for any other Item the as cast gives null.
        Ammo ammo = item as Ammo;
        ammo.prefab = prefab;
        ammo.ammoType = ammoType;
        ammo.damage = damage;
        ammo.damageType = damageType;
    }
}
