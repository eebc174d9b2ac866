/*
 * Makes the attached camera render a depth texture when it starts.
 */
using UnityEngine;

public class WriteDepth : MonoBehaviour
{
	void Start()
	{
		GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
	}
}
