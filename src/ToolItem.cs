/*
 * An item with tool data that can duplicate itself. Copy creates a fresh ToolItem
 * ScriptableObject, and CopyValues fills the base Item fields first, then the tool's own.
 */
using UnityEngine;

[System.Serializable]
public class ToolItem : Item
{
    public ToolType toolType;
    public string attachmentName;
    public int strength;

    public override Item Copy()
    {
        Item item = ScriptableObject.CreateInstance<ToolItem>();
        CopyValues(item);
        return item;
    }

    protected override void CopyValues(Item item)
    {
        base.CopyValues(item);
        ToolItem tool = item as ToolItem;
        tool.toolType = toolType;
        tool.attachmentName = attachmentName;
        tool.strength = strength;
    }
}
