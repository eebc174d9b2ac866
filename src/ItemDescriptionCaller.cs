/*
 * Tags a UI object with the item the description panel shows.
 */
using UnityEngine;

public class ItemDescriptionCaller : MonoBehaviour
{
    [HideInInspector]
    public Item item;
}
