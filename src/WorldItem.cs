/*
 * Manages an object placed on a chunk cell. Init positions it, mirrors it when its side differs
 * from the Misc's default, caches its components, registers the indestructible cells of the
 * needed-block set it stands on, and records its plant time. Activation, fire and growth go to the
 * cached components when present; otherwise the item handles them itself, marking the chunk to
 * save on changes the game asks for. Hits add up until they reach misc.resistance, and then either
 * the ItemDeath listeners or chunk.RemoveItem take over. Removed releases the registered cells,
 * spawns pickups and destroys the object. SaveToStream and LoadFromStream must write and read the
 * same fields in the same order.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class WorldItem : MonoBehaviour
{
    [HideInInspector]
    public Misc misc;
    [HideInInspector]
    public Chunk chunk;
    [HideInInspector]
    public int x, y;

    // Starting state comes from the prefab (e.g. a lit torch)
    public bool active;

    /// <summary>
    /// Facing given to Init; it is saved as one byte and compared with misc.defaultSide to decide
    /// whether the sprite is mirrored.
    /// </summary>
    private SideDirection side;
    /// <summary>
    /// Sum of all hits since placement; it is not saved, so a loaded item starts undamaged.
    /// </summary>
    private float damage;
    // Index of the needed set of misc.neededBlocks the item stands on, -1 when none
    private int neededSet = -1;
    // Game time the item was placed or grew into this stage
    private double plantTime;

    /// <summary>
    /// Filled once in Init; every method below relies on Init having run, because these stay null
    /// before it.
    /// </summary>
    private IInteractable[] interactables;
    private ICustomData[] customData;
    private ICustomActivation activation;
    private ICustomGrow customGrow;
    private IFlammable flammable;
    private ObjectParticleActivator[] activators;

    /// <summary>
    /// With a listener attached, reaching resistance raises ItemDeath instead of removing the item,
    /// so the listener decides what happens to it.
    /// </summary>
    public event EventHandler<DamageEventArgs> ItemDamage;
    public event EventHandler<DeathEventArgs> ItemDeath;

    public SideDirection Side
    {
        get
        {
            return side;
        }
    }

    /// <summary>
    /// Cells are half a unit: with the chunk at (10, 4), cell (3, 2) and placeMarkPosition (0.25,
    /// 0), the item sits at (11.75, 5), and z is kept.
    /// </summary>
    public void Init(Chunk chunk, int x, int y, Misc misc, SideDirection side)
    {
        this.chunk = chunk;
        this.x = x;
        this.y = y;
        this.misc = misc;
        this.side = side;

        // Same place as the PlaceMark sprite
        transform.position = new Vector3(chunk.cachedPosition.x + x * 0.5f + misc.placeMarkPosition.x,
            chunk.cachedPosition.y + y * 0.5f + misc.placeMarkPosition.y, transform.position.z);
        // The flip negates the current x scale, so a second Init with a non-default side on the
        // same object would undo the mirror.
        if (side != misc.defaultSide)
        {
            Vector3 scale = transform.localScale;
            scale.x = -scale.x;
            transform.localScale = scale;
        }

        interactables = GetComponents<IInteractable>();
        customData = GetComponents<ICustomData>();
        activation = GetComponent<ICustomActivation>();
        customGrow = GetComponent<ICustomGrow>();
        flammable = GetComponent<IFlammable>();
        activators = GetComponentsInChildren<ObjectParticleActivator>();

        for (int i = 0; i < interactables.Length; i++)
        {
            interactables[i].Init(this);
        }

        // Gets the index of the needed set that matches at this cell (-1 for none), then registers
        // that set's indestructible cells with Planet.
        neededSet = chunk.CheckNeededBlocks(misc.neededBlocks, x, y);
        SetIndestructibleBlocks(true);
        plantTime = SceneDefinitions.Instance.inMapEditor ? 0 : GameManager.Instance.CurrentTime;

        // A prefab with active set starts its particle activators without marking the chunk to
        // save.
        if (active)
        {
            Enable(false);
        }
    }

    public void Interact()
    {
        for (int i = 0; i < interactables.Length; i++)
        {
            interactables[i].InteractAction();
        }
    }

    /// <summary>
    /// Sets only the flag and the particles; ICustomActivation is consulted by ToogleActive, not
    /// here.
    /// </summary>
    public void Enable(bool markToSave)
    {
        active = true;
        if (!SceneDefinitions.Instance.inMapEditor)
        {
            for (int i = 0; i < activators.Length; i++)
            {
                activators[i].Activate();
            }
        }
        if (markToSave)
        {
            chunk.MarkToSave();
        }
    }

    /// <summary>
    /// Unlike Enable, this stops the particles in the map editor too.
    /// </summary>
    public void Disable(bool markToSave)
    {
        active = false;
        for (int i = 0; i < activators.Length; i++)
        {
            activators[i].Deactivate();
        }
        if (markToSave)
        {
            chunk.MarkToSave();
        }
    }

    /// <summary>
    /// Turning off goes through Deactivate. Turning on prefers ICustomActivation, and only the
    /// fallback Enable(true) marks the chunk here.
    /// </summary>
    public void ToogleActive()
    {
        if (active)
        {
            Deactivate();
        }
        else if (activation != null)
        {
            activation.Activate();
        }
        else
        {
            Enable(true);
        }
    }

    public void Deactivate()
    {
        if (activation != null)
        {
            activation.Deactivate();
        }
        else
        {
            Disable(true);
        }
    }

    // Lit things (fire, light) that water puts out
    public bool LightsOnWater()
    {
        // An active item with no particle activators counts as unlit.
        return active && activators.Length > 0;
    }

    public void SetFire()
    {
        if (flammable != null)
        {
            flammable.SetFire();
        }
    }

    // A hit from a tool (Chunk.DamageBlock on one of its cells)
    public void Damage(float amount, int side)
    {
        // Damage never decays. With resistance 3 and hits of 1, the third hit reaches it, and each
        // later hit raises ItemDeath again while the item still stands.
        damage += amount;

        // Raised on every hit, before the death check, with this hit's amount and the caller's
        // side value.
        if (ItemDamage != null)
            ItemDamage(this, new DamageEventArgs(amount, side));

        if (damage >= misc.resistance)
        {
            if (ItemDeath != null)
                ItemDeath(this, new DeathEventArgs(amount, side));
            else
                chunk.RemoveItem(this, true, true, true);
        }
    }

    // Checks the needed blocks again after one of them changed; false when no needed set holds the item anymore
    public bool Rematch()
    {
        int set = chunk.CheckNeededBlocks(misc.neededBlocks, x, y);
        // On -1 the current set stays registered; only a removal through Removed releases it.
        if (set == -1)
        {
            return false;
        }
        // The old set is released before the new one is added, so cells shared by both end up
        // registered.
        if (set != neededSet)
        {
            SetIndestructibleBlocks(false);
            neededSet = set;
            SetIndestructibleBlocks(true);
        }
        return true;
    }

    // ICustomGrow items have their own check; the others turn into their next stage after the Misc's growTime,
    // when the cells it needs are free
    public void GrowCheck()
    {
        // Only itemsToGrow[0] is used. With growTime 60, nothing happens at 45 elapsed; from 60
        // on, the next stage's marked cells are checked, and if they pass, the item is replaced in
        // place with no pickup.
        if (customGrow != null)
        {
            customGrow.GrowCheck();
        }
        else if (misc.itemsToGrow.Count > 0 && GameManager.Instance.TimeDifference(plantTime) >= misc.growTime
            && chunk.CheckMarkedBlocks(misc.itemsToGrow[0].misc.markedBlocks, x, y, this))
        {
            ChangeItem(misc.itemsToGrow[0].misc, false, true);
        }
    }

    // Replaces this item by another Misc in the same place (e.g. the burnt tree)
    public void ChangeItem(Misc newMisc, bool generatePickup, bool destroy)
    {
        // The old item is removed and the chunk marked to save, then the new Misc is set at the
        // same cell with the same side; a null newMisc just leaves the cell empty.
        chunk.RemoveItem(this, generatePickup, destroy, true);
        if (newMisc)
        {
            chunk.SetItem(x, y, newMisc, false, side, false, true);
        }
    }

    public void Remove(bool generatePickup, bool destroy, bool markToSave)
    {
        chunk.RemoveItem(this, generatePickup, destroy, markToSave);
    }

    // Called by Chunk.RemoveItem once the item left the chunk
    public void Removed(bool generatePickup, bool destroy)
    {
        // Clearing neededSet makes any later SetIndestructibleBlocks call a no-op, so a repeated
        // Removed does not touch Planet again.
        SetIndestructibleBlocks(false);
        neededSet = -1;

        if (generatePickup)
        {
            for (int i = 0; i < interactables.Length; i++)
            {
                interactables[i].OnGeneratePickup();
            }

            // Each drop entry rolls its own quantity, and only positive ones spawn; with no drop
            // entries the Misc itself drops once.
            if (misc.drops.Count > 0)
            {
                for (int i = 0; i < misc.drops.Count; i++)
                {
                    ItemQuantity drop = misc.drops[i].GenerateDrop();
                    if (drop.quantity > 0)
                    {
                        SpawnPickup(drop.item, drop.quantity);
                    }
                }
            }
            else
            {
                SpawnPickup(misc, 1);
            }
        }

        if (destroy)
        {
            // Unity destroys the object after the current frame's update, so its fields stay
            // readable for the rest of this call.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Spawns near the cell centre at z 0, with x jittered by up to 0.3 and a random tilt of up to
    /// 30 degrees; chunk (10, 4) and cell (3, 2) give about (11.75, 5.25).
    /// </summary>
    private void SpawnPickup(Item item, int quantity)
    {
        Vector3 p = chunk.cachedPosition;
        GameObject b = Instantiate(GameManager.Instance.pickupBlock, new Vector3(
            p.x + x * .5f + .25f + UnityEngine.Random.Range(-.3f, .3f),
            p.y + y * .5f + .25f, 0f), Quaternion.identity);

        b.transform.eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(30, -30));
        Pickup pickup = b.GetComponent<Pickup>();
        pickup.Item = ItemFactory.CreateFromItem(item);
        pickup.Quantity = quantity;
    }

    private void SetIndestructibleBlocks(bool add)
    {
        // Nothing to do when no set matched or the index lies outside the Misc's list.
        if (neededSet < 0 || neededSet >= misc.neededBlocks.Count)
        {
            return;
        }

        List<NeededBlock> set = misc.neededBlocks[neededSet].neededSet;
        for (int i = 0; i < set.Count; i++)
        {
            // Offsets are relative to the item's cell: offset (0, -1) from cell (3, 2) registers
            // (3, 1) on the back or front layer.
            if (set[i].type == NeededType.NeededIndestructible || set[i].type == NeededType.BackNeededIndestructible)
            {
                bool isBack = set[i].type == NeededType.BackNeededIndestructible;
                if (add)
                {
                    Planet.Instance.AddIndestructibleBlock(this, chunk, x + set[i].x, y + set[i].y, isBack);
                }
                else
                {
                    Planet.Instance.RemoveIndestructibleBlock(this, chunk, x + set[i].x, y + set[i].y, isBack);
                }
            }
        }
    }

    // Misc id, side, active, the plant time of items that grow, then the components' data (no position)
    public void SaveToStream(BinaryWriter writer)
    {
        // The record has no length prefix. A growing Misc writes 2 + 1 + 1 + 8 bytes before the
        // components' data, and a non-growing one writes 4.
        writer.Write((ushort)misc.id);
        writer.Write((byte)side);
        writer.Write(active);
        if (misc.itemsToGrow.Count > 0)
        {
            writer.Write(plantTime);
        }
        // GetComponents order must be the same at load, and each component must read exactly what
        // it wrote.
        for (int i = 0; i < customData.Length; i++)
        {
            customData[i].SaveToStream(writer);
        }
    }

    // Reads what SaveToStream wrote; null if the item could not be placed
    public static WorldItem LoadFromStream(Chunk chunk, int x, int y, BinaryReader reader)
    {
        Item item;
        // An unknown id leaves item null, and the as-cast below then gives a null misc.
        ItemDatabase.Instance.items.TryGetValue(reader.ReadUInt16(), out item);
        SideDirection side = (SideDirection)reader.ReadByte();

        Misc misc = item as Misc;
        // On these early returns the record's active flag, plant time and component data are not
        // read.
        if (!misc)
        {
            return null;
        }

        WorldItem worldItem = chunk.SetItem(x, y, misc, false, side, false, false);
        if (!worldItem)
        {
            return null;
        }

        // active before the components' data (Cooker reads it)
        if (reader.ReadBoolean())
        {
            // The saved flag overrides whatever state placement gave the item, without marking the
            // chunk to save.
            worldItem.Enable(false);
        }
        else
        {
            worldItem.Disable(false);
        }
        if (misc.itemsToGrow.Count > 0)
        {
            // Replaces the load-time clock value from placement, so growth keeps its progress
            // across saves.
            worldItem.plantTime = reader.ReadDouble();
        }
        for (int i = 0; i < worldItem.customData.Length; i++)
        {
            worldItem.customData[i].LoadFromStream(reader);
        }
        return worldItem;
    }
}
