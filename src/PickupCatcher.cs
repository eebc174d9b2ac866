/*
 * Adds pickups that touch its trigger to the inventory with their quantity, plays the collect
 * sound and destroys them. Pickups stay in place when there is no space.
 */
using UnityEngine;

public class PickupCatcher : MonoBehaviour
{
	Inventory inventory;

	void Start()
	{
		inventory = MenuManager.Instance.Inventory;
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("Pickup"))
		{
			Pickup pickup = other.GetComponent<Pickup>();
			if (inventory.HaveSpace(pickup.Item))
			{
				inventory.AddItem(pickup.Item, pickup.Quantity, true);
				AudioManager.Instance.Spawn(AudioManager.Instance.collectDrop, transform).Play();
				Destroy(other.gameObject);
			}
		}
	}
}
