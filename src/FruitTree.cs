/*
 * Turns a fruit-bearing tree into pickups and a replacement item when it is interacted with. Init
 * must run first, because it stores the world item and the TreeItem component that InteractAction
 * reads. InteractAction spawns each generated drop at the tree's spawn points, swaps the tree in
 * its chunk for the first item it grows into, and destroys this object. The grow and pickup
 * callbacks do nothing.
 */
using UnityEngine;

public class FruitTree : MonoBehaviour, ICustomGrow, IInteractable
{

	/* ================================================================================ */
	#region + Variables & Properties +
	/* ================================================================================ */

	private WorldItem worldItem = null;
	private TreeItem tree = null;

	#endregion
	/* ================================================================================ */


	public void Init(WorldItem worldItem)
	{
		this.worldItem = worldItem;
		tree = GetComponent<TreeItem>();
	}

	public void InteractAction()
	{
		// Cycles through the spawn points across all drops. With 3 points and 5 pickups, the
		// points used are 0, 1, 2, 0, 1.
		int spawnsIndex = 0;
		for (int i = 0; i < worldItem.misc.drops.Count; i++)
		{
			ItemQuantity qnty = worldItem.misc.drops[i].GenerateDrop();
			for (int q = 0; q < qnty.quantity; q++)
			{
				// Rotates the local spawn offset by the tree's rotation before adding its
				// position, so the drop points turn with the tree.
				GameObject pickup = Instantiate(GameManager.Instance.pickupBlock, (transform.rotation * tree.dropSpawnPositions[spawnsIndex]) + transform.position, Quaternion.identity);
				pickup.transform.eulerAngles = new Vector3(0, 0, Random.Range(30, -30));

				Pickup pickup_script = pickup.GetComponent<Pickup>();
				// Each pickup gets its own item created from the drop's item.
				pickup_script.Item = ItemFactory.CreateFromItem(worldItem.misc.drops[i].item);
				spawnsIndex++;
				if (spawnsIndex >= tree.dropSpawnPositions.Count)
				{
					spawnsIndex = 0;
				}
			}
		}

		worldItem.chunk.RemoveItem(worldItem, false, false, false);
		// Places the first grow entry at the same cell and side the tree occupied.
		worldItem.chunk.SetItem(worldItem.x, worldItem.y, worldItem.misc.itemsToGrow[0].misc, false, worldItem.Side, true, true, true);

		Destroy(gameObject);
	}

	public void OnGeneratePickup()
	{
	}


	public void GrowCheck()
	{
	}
}
