/// <summary>
/// Pairs an item with an amount, as used for recipe ingredients.
/// </summary>
[System.Serializable]
public class ItemQuantity
{
    public Item item;
    public int quantity;

    public ItemQuantity(Item item, int quantity)
    {
        this.item = item;
        this.quantity = quantity;
    }
}
