/*
 * At start, negates this object's world z when the parent's local y rotation is strictly between
 * 90 and 270 degrees.
 */
using UnityEngine;

public class LightPosition : MonoBehaviour {

	// Use this for initialization
	void Start () {
        if (transform.parent.localEulerAngles.y > 90) {
            if (transform.parent.localEulerAngles.y < 270) {
                transform.position = new Vector3(transform.position.x,
                    transform.position.y, transform.position.z * -1);
            }
        }

	}
	
}
