using UnityEngine;

public class OrthographicSort : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
	}
}
