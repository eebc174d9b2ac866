/*
 * Destroys its own GameObject destroyDelay seconds after Start, 0.1 by default, using a coroutine
 * that waits on scaled game time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayDestroy : MonoBehaviour
{
    public float destroyDelay = 0.1f;
    private void Start() { StartCoroutine(DoDestroy()); }
    private IEnumerator DoDestroy() { yield return new WaitForSeconds(destroyDelay); Destroy(gameObject); }
}
