/// <summary>
/// Serializable wrapper around the Misc item that something grows into.
/// </summary>
[System.Serializable]
public class ItemToGrow
{
    public Misc misc;
}
