/*
 * Any 2D collider entering this trigger enables the passthrough collider when marked up and
 * disables it otherwise, without checking what entered.
 */
using UnityEngine;

public class StairsTrigger : MonoBehaviour {

	[Tooltip("Collider to activate and deactivate according to the stairs direction")] public Collider2D passthrough;
	[Tooltip("This trigger is for when going up the stairs where it should activate the passthrough")] public bool up;

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (up) passthrough.enabled = true;
		else passthrough.enabled = false;
	}
}
