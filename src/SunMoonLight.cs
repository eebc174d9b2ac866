/*
 * Keeps this light over the sun on the background camera's screen, at the light's own depth.
 */
using UnityEngine;

public class SunMoonLight : MonoBehaviour {

	public Transform	sun;
	public Camera		backgroundCamera;

	private void Update()
	{
		Vector3 v = backgroundCamera.WorldToScreenPoint(sun.position);
		transform.position = backgroundCamera.ScreenToWorldPoint(new Vector3(v.x, v.y, transform.position.z - backgroundCamera.transform.position.z));
	}
}
