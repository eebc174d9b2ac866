/*
 * Makes this object's Camera also render a depth texture from start.
 */
using UnityEngine;

public class TurnOnDepthBuffer : MonoBehaviour {

	private void Start()
	{
		GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
	}
}
