/*
 * Each late frame, places this object at the mouse's pixel position plus offset.
 */
using UnityEngine;

public class AlwaysOnMousePosition : MonoBehaviour {

	public Vector3				offset;

	private void LateUpdate()
	{
		transform.position = Input.mousePosition + offset;
	}
}
