/*
 * Base for components that answer a yes-or-no restriction check.
 */
using UnityEngine;

public abstract class ItemRestriction : MonoBehaviour
{
    public abstract bool CheckRestriction();
}
