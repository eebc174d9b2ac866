using UnityEngine;

// Highlight of a hotbar column (main and secondary slot) while it is the selected one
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
