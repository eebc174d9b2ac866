// A stage a Misc turns into (e.g. the fruit tree without fruit after a harvest)
[System.Serializable]
public class ItemToGrow
{
    public Misc misc;
}
