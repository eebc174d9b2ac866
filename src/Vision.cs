/*
 * Raises PlayerOnSight with empty event data when a collider tagged isPlayer enters this object's
 * 2D trigger.
 */
using System;
using UnityEngine;

public class Vision : MonoBehaviour
{
    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("isPlayer"))
        {
            if (PlayerOnSight != null)
                PlayerOnSight(this, EventArgs.Empty);
        }
    }

    public event EventHandler PlayerOnSight;
}
