/*
 * Armor item data: defense, armor type, a skin name, a hair-removal flag and five elemental
 * resistances. Copy creates a new Armor and fills the base fields before these.
 */
using UnityEngine;

[System.Serializable]
public class Armor : Item
{
    public int defense;
    public ArmorType armorType;
    public string skin;
    public bool removeHair;

    public int fireRes;
    public int iceRes;
    public int electricalRes;
    public int earthRes;
    public int poisonRes;

    /// <summary>
    /// Always returns Armor, and assignments are ignored.
    /// </summary>
    public override Category Category
    {
        get
        {
            return Category.Armor;
        }
        set
        {
        }
    }

    public override Item Copy()
    {
        Item item = ScriptableObject.CreateInstance<Armor>();
        CopyValues(item);
        return item;
    }

    protected override void CopyValues(Item item)
    {
        base.CopyValues(item);
        // Expects an Armor instance; the as cast yields null for any other Item.
        Armor armor = item as Armor;
        armor.defense = defense;
        armor.armorType = armorType;
        armor.skin = skin;
        armor.removeHair = removeHair;
        armor.fireRes = fireRes;
        armor.iceRes = iceRes;
        armor.electricalRes = electricalRes;
        armor.earthRes = earthRes;
        armor.poisonRes = poisonRes;
    }
}
