/*
 * Rolls one possible item drop: a probability check decides whether anything drops, then a
 * quantity is picked between the two bounds inclusive.
 */
using UnityEngine;

[System.Serializable]
public class Drop {
    public Item item;
    public int minQuantity;
    public int maxQuantity;
    public float probability;

    public Drop(Item item, int minQuantity, int maxQuantity, float probability) {
        this.item = item;
        this.minQuantity = minQuantity;
        this.maxQuantity = maxQuantity;
        this.probability = probability;
    }

    public ItemQuantity GenerateDrop() {
        if (Random.value <= probability) {
            if (minQuantity == maxQuantity) {
                return new ItemQuantity(item, minQuantity);
            } else {
                // Integer Random.Range excludes its upper bound, hence the +1; min 2 and max 4
                // gives 2, 3 or 4.
                return new ItemQuantity(item, Random.Range(minQuantity, maxQuantity+1));
            }
            
        } else {
            return new ItemQuantity(item, 0);
        }
    }
}
