/// <summary>
/// Kinds of tool stored in ToolItem.toolType.
/// </summary>
public enum ToolType
{
    Pickaxe,
    Axe,
    Hoe
}
