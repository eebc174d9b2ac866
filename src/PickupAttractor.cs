/*
 * Starts homing for pickups that enter its trigger, but only if the inventory has space for the
 * item.
 */
using UnityEngine;

public class PickupAttractor : MonoBehaviour
{
	public void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("Pickup"))
		{
			Pickup pickup = other.GetComponent<Pickup>();
			if (MenuManager.Instance.Inventory.HaveSpace(pickup.Item))
			{
				pickup.Seek(transform);
			}
		}
	}
}
