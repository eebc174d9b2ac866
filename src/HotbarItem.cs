/*
 * Hotbar slot that shows its selection object when selected and hides it when unselected.
 */
using UnityEngine;

public class HotbarItem : MonoBehaviour
{
    public GameObject selection;

    public void Select()
    {
        selection.SetActive(true);
    }

    public void Unselect()
    {
        selection.SetActive(false);
    }
}
