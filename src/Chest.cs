/*
 * Holds a fixed number of item slots for a world object, opens and closes its window on
 * interaction, and writes or reads those slots in a binary stream. Init must run first, since it
 * stores the world item and allocates the slots. InteractAction starts OpenWindow as a coroutine,
 * and Closed clears the open state and marks the owning chunk for saving. When the object is
 * turned into pickups, each filled slot becomes its own pickup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class Chest : MonoBehaviour, ICustomData, IInteractable {
    public ChestSize size;
    public bool haveSpineAnimation;

    private WorldItem worldItem;
    [HideInInspector]
    public ItemQuantity[] slots;
    [HideInInspector]
    public ChestWindow chestWindow;

    private SkeletonAnimation skeleton;

    public SFX openSound;
    public SFX closeSound;

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;

        // The numeric value of size is the slot count; slots start as null and are treated as
        // empty throughout.
        slots = new ItemQuantity[(int)size];

        if (haveSpineAnimation)
        {
            skeleton = GetComponentInChildren<SkeletonAnimation>();
            skeleton.state.SetAnimation(0, "closed", false);
        }
    }

    public void InteractAction()
    {
        // Cancels a pending OpenWindow, for example one still in its 0.2 second wait, before
        // deciding whether to open or close.
        StopAllCoroutines();
        // A non-null chestWindow is treated as open, so interacting again closes it.
        if (chestWindow)
        {
            chestWindow.Close();
        }
        else
        {
            switch (size)
            {
                case ChestSize.Tiny:
                    StartCoroutine(OpenWindow("Tiny Chest"));
                    break;
                case ChestSize.Small:
                    StartCoroutine(OpenWindow("Small Chest"));
                    break;
                case ChestSize.Medium:
                    StartCoroutine(OpenWindow("Medium Chest"));
                    break;
                case ChestSize.Large:
                    StartCoroutine(OpenWindow("Large Chest"));
                    break;
                case ChestSize.ExtraLarge:
                    StartCoroutine(OpenWindow("Extra Large Chest"));
                    break;
            }
        }
    }

    private IEnumerator OpenWindow(string windowName)
    {
        // If any window whose name contains Chest was closed, waits briefly before opening this
        // one.
        if (MenuManager.Instance.CloseAllWindowsWithWord("Chest"))
        {
            yield return new WaitForSeconds(0.2f);
        }

        if (haveSpineAnimation)
        {
            skeleton.state.SetAnimation(0, "open", false);
        }

        if (openSound)
        {
            AudioManager.Instance.Spawn(openSound, transform).Play();
        }

        (MenuManager.Instance.GetWindow(windowName) as ChestWindow).Open(LanguageManager.Instance.GetItemName(worldItem.misc), this);
    }

    public void OnGeneratePickup()
    {
        Vector3 p = worldItem.chunk.cachedPosition;
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] != null && slots[i].item != null)
            {
                // Chunk origin plus the tile coordinate at 0.5 units per tile, plus 0.25 to reach
                // the tile centre, with up to 0.3 of horizontal jitter; chunk x 10 and tile x 4
                // give 12.25 plus or minus 0.3.
                GameObject b = Instantiate(GameManager.Instance.pickupBlock, new Vector3(
                p.x + worldItem.x * .5f + .25f + Random.Range(-.3f, .3f),
                p.y + worldItem.y * .5f + .25f, 0f), Quaternion.identity);

                b.transform.eulerAngles = new Vector3(0f, 0f, Random.Range(30, -30));
                Pickup pkup = b.GetComponent<Pickup>();
                pkup.Item = slots[i].item;
                pkup.Quantity = slots[i].quantity;
            }
        }
    }

    /// <summary>
    /// Writes exactly size entries, each a bool presence flag followed, for filled slots, by the
    /// item data and the quantity; LoadFromStream reads them in this same order.
    /// </summary>
    public void SaveToStream(BinaryWriter writer)
    {
        for (int i = 0; i < (int)size; i++)
        {
            if(slots[i] == null || slots[i].item == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                slots[i].item.SaveToStream(writer);
                // Quantities above 65535 wrap when cast to ushort.
                writer.Write((ushort)slots[i].quantity);
            }
        }
    }

    public void LoadFromStream(BinaryReader reader)
    {
        for (int i = 0; i < (int)size; i++)
        {
            if(reader.ReadBoolean())
            {
                Item item = ItemFactory.LoadFromStream(reader);
                ushort quantity = reader.ReadUInt16();
                // Reuses an existing ItemQuantity when there is one; slots whose flag is false
                // keep whatever they already hold.
                if (slots[i] == null)
                {
                    slots[i] = new ItemQuantity(item,quantity);
                }
                else
                {
                    slots[i].item = item;
                    slots[i].quantity = quantity;
                }
            }
        }
    }

    public void Closed()
    {
        if (haveSpineAnimation)
        {
            skeleton.state.SetAnimation(0, "close", false);
        }

        if(closeSound)
        {
            AudioManager.Instance.Spawn(closeSound, transform).Play();
        }

        // Marks the chunk for saving, since the slot contents can change while the window is open.
        worldItem.chunk.MarkToSave();
        chestWindow = null;
    }
}
