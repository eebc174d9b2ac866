/*
 * Placeable item type that adds prefab, placement, breaking, fuel, drop, fire and growth settings
 * to Item. Copy creates a new Misc, and CopyValues fills it after the base Item fields. A field
 * added here is lost in copies unless CopyValues also copies it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Misc : Item
{
    public GameObject prefab;

    public Sprite placeMark;
    public Vector2 placeMarkPosition;
    public SideDirection defaultSide;
    public bool allowChangeSide;

    // Animation and attachment when held in the secondary hand (e.g. a torch)
    public string secondaryAnim;
    public string secondaryAttachment;

    // Cells it occupies and the alternative sets of blocks it needs to stand
    public List<MarkedBlock> markedBlocks = new List<MarkedBlock>();
    public List<NeededSet> neededBlocks = new List<NeededSet>();

    public bool breakableByPickaxe;
    public bool breakableByAxe;
    public int resistance;

    public bool isFuel;
    public float fuelTime;

    public List<Drop> drops = new List<Drop>();
    public Misc changeOnFire;
    public List<ItemToGrow> itemsToGrow = new List<ItemToGrow>();
    // Game seconds before it turns into itemsToGrow[0]
    public float growTime;

    public override Item Copy()
    {
        // CreateInstance makes a new ScriptableObject, so the source item is not the object
        // returned.
        Item item = ScriptableObject.CreateInstance<Misc>();
        CopyValues(item);
        return item;
    }

    protected override void CopyValues(Item item)
    {
        base.CopyValues(item);
        // The cast relies on item being a Misc, which Copy ensures by creating one.
        Misc misc = item as Misc;
        misc.prefab = prefab;
        misc.placeMark = placeMark;
        misc.placeMarkPosition = placeMarkPosition;
        misc.defaultSide = defaultSide;
        misc.allowChangeSide = allowChangeSide;
        misc.secondaryAnim = secondaryAnim;
        misc.secondaryAttachment = secondaryAttachment;
        // Lists and asset references are assigned, not cloned, so a copy shares markedBlocks,
        // neededBlocks, drops and itemsToGrow with its source, and changing one list changes both.
        misc.markedBlocks = markedBlocks;
        misc.neededBlocks = neededBlocks;
        misc.breakableByPickaxe = breakableByPickaxe;
        misc.breakableByAxe = breakableByAxe;
        misc.resistance = resistance;
        misc.isFuel = isFuel;
        misc.fuelTime = fuelTime;
        misc.drops = drops;
        misc.changeOnFire = changeOnFire;
        misc.itemsToGrow = itemsToGrow;
        misc.growTime = growTime;
    }
}
