/*
 * An item with weapon data that can duplicate itself. Copy makes a fresh Weapon ScriptableObject,
 * and CopyValues copies the base fields, then the weapon's own.
 */
using UnityEngine;

[System.Serializable]
public class Weapon : Item
{
    public WeaponType weaponType;
    public string attachmentName;
    public int minDamage;
    public int maxDamage;

    public override Category Category
    {
        get
        {
            return Category.Weapon;
        }
        // Category is fixed to Weapon; assignments are ignored.
        set
        {
        }
    }

    public override Item Copy()
    {
        Item item = ScriptableObject.CreateInstance<Weapon>();
        CopyValues(item);
        return item;
    }

    protected override void CopyValues(Item item)
    {
        base.CopyValues(item);
        Weapon weapon = item as Weapon;
        weapon.weaponType = weaponType;
        weapon.attachmentName = attachmentName;
        weapon.minDamage = minDamage;
        weapon.maxDamage = maxDamage;
    }
}
