/*
 * Runs a fuel-burning cooker placed in the world. It keeps three slot arrays (fuel, items to cook,
 * cooked output), burns fuel one unit at a time and turns cookable items into their cooked form as
 * game time passes. Cooking is not ticked every frame. CheckCook settles it on demand by comparing
 * GameManager's current time with two stored timestamps, activationTime and fuelTime, and here it
 * runs on deactivation and after loading. A coroutine, timed from the total fuel left, calls
 * Deactivate when that fuel should run out. The open CookerWindow is told to refresh whenever
 * slots change, and the slots plus both timestamps go to and from the chunk's binary stream.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using Spine.Unity;

public class Cooker : MonoBehaviour, ICustomActivation, ICustomData, IInteractable
{
    /// <summary>
    /// Slot counts. Init allocates the three arrays with these lengths, and SaveToStream and
    /// LoadFromStream rely on them matching, since no count is written to the stream.
    /// </summary>
    public int fuelSize;
    public int toCookSize;
    public int cookedSize;

    public bool haveSpineAnimation;
    /// <summary>
    /// Looked up in Init only when haveSpineAnimation is set; every animation call checks that flag
    /// first, so it stays null otherwise.
    /// </summary>
    SkeletonAnimation skeleton;

    public float fuelMultiplier = 1;
    public float speedMultiplier = 1;
    [HideInInspector]
    public ItemQuantity[] fuelSlots;
    [HideInInspector]
    public ItemQuantity[] toCookSlots;
    [HideInInspector]
    public ItemQuantity[] cookedSlots;

    public SFX turnOn;
    public SFX turnOff;

    [HideInInspector]
    public WorldItem worldItem;
    [HideInInspector]
    public CookerWindow cookerWindow;

    /// <summary>
    /// Game time from which cooking progress is counted. CheckCook moves it forward by each
    /// finished item's cookTime, so partial progress carries over to the next item.
    /// </summary>
    [HideInInspector]
    public double activationTime;
    /// <summary>
    /// Game time at which the fuel consumed so far runs out. Activate sets it from one unit and
    /// CheckCook extends it one unit at a time; fuel still sitting in the slots is not included.
    /// </summary>
    double fuelTime;

    /// <summary>
    /// Must run before LoadFromStream, which fills the arrays created here.
    /// </summary>
    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
        fuelSlots = new ItemQuantity[fuelSize];
        toCookSlots = new ItemQuantity[toCookSize];
        cookedSlots = new ItemQuantity[cookedSize];

        if (haveSpineAnimation)
        {
            skeleton = GetComponentInChildren<SkeletonAnimation>();
            skeleton.state.SetAnimation(0,"closed",false);
        }
    }

    /// <summary>
    /// Acts as a toggle: Closed clears cookerWindow, so a set reference means this cooker's window
    /// is showing.
    /// </summary>
    public void InteractAction()
    {
        if (cookerWindow)
        {
            cookerWindow.Close();
        }
        else
        {
            StartCoroutine(OpenWindow("Cooker"));
        }
    }

    /// <summary>
    /// The Cooker window is fetched by name and shared, so if it is already open it is closed first
    /// and given 0.2 seconds before reopening for this cooker.
    /// </summary>
    IEnumerator OpenWindow(string windowName)
    {
        if (MenuManager.Instance.GetWindow(windowName).isOpen)
        {
            MenuManager.Instance.CloseWindow(windowName);
            yield return new WaitForSeconds(0.2f);
        }
        if (haveSpineAnimation)
        {
            skeleton.state.SetAnimation(0, "open", false);
        }
        if (turnOn)
        {
            AudioManager.Instance.Spawn(turnOn, transform).Play();
        }

        (MenuManager.Instance.GetWindow(windowName) as CookerWindow).Open(LanguageManager.Instance.GetItemName(worldItem.misc), this, worldItem.active);
     }

    /// <summary>
    /// Consumes one fuel unit up front through GetFuel, so fuelTime covers only that unit, and the
    /// shutdown timer adds CalculateFuelTime for the units still in the slots. Example: at time
    /// 100, an ore with fuelTime 20 and two more of it left give fuelTime 120 and a wait of 120 +
    /// 40 - 100 = 60. Returns false without fuel, otherwise whatever Enable left in
    /// worldItem.active.
    /// </summary>
    public bool Activate()
    {
        if (!HaveFuel())
        {
            return false;
        }
        fuelTime = GameManager.Instance.CurrentTime + GetFuel();
        activationTime = GameManager.Instance.CurrentTime;
        worldItem.Enable(true);
        // Only one shutdown timer may run, so earlier coroutines, including any pending
        // DeactivateWithoutFuel, are stopped first.
        StopAllCoroutines();
        StartCoroutine(DeactivateWithoutFuel((float)(fuelTime + CalculateFuelTime() - GameManager.Instance.CurrentTime)));
        return worldItem.active;
    }

    public void Deactivate()
    {
        // Cooking is settled before Disable because CheckCook does nothing once worldItem.active
        // is false.
        CheckCook();
        worldItem.Disable(true);
        StopAllCoroutines();
        if (cookerWindow)
        {
            cookerWindow.UpdateButton();
        }
    }

    public void CheckCook()
    {
        // a cooker put out cooks nothing, however much of its last fuel was left
        if (!SceneDefinitions.Instance.inMapEditor && worldItem.active)
        {
            // Burns further fuel units, one per pass, until the burned fuel reaches the current
            // time or no fuel slot holds an item.
            while (worldItem.active && GameManager.Instance.CurrentTime > fuelTime && HaveFuel())
            {
                fuelTime += GetFuel();
            }
            // Time available for cooking: the burning time elapsed since activationTime, capped at
            // the moment the burned fuel ran out.
            double cookTime = Math.Min(GameManager.Instance.CurrentTime, fuelTime) - activationTime;
            for (int i = 0; i < toCookSlots.Length; i++)
            {
                if (toCookSlots[i] != null && toCookSlots[i].item && toCookSlots[i].quantity > 0 && toCookSlots[i].item is Consumable)
                {
                    // Example: activationTime 100, now 130, fuelTime 125 and a cookTime of 10 give
                    // 25. Two items cook (activationTime becomes 110, then 120) and the remaining
                    // 5 waits for a later call. Because activationTime is shared, leftover time
                    // carries into the next slot. The loop ends when the slot empties or the item
                    // has no itemOnCook.
                    while (toCookSlots[i] != null && toCookSlots[i].item && (toCookSlots[i].item as Consumable).itemOnCook && (toCookSlots[i].item as Consumable).cookTime <= cookTime)
                    {
                        if (AddCooked((toCookSlots[i].item as Consumable).itemOnCook))
                        {
                            activationTime += (toCookSlots[i].item as Consumable).cookTime;
                            cookTime = Math.Min(GameManager.Instance.CurrentTime, fuelTime) - activationTime;
                            toCookSlots[i].quantity--;
                            if (toCookSlots[i].quantity == 0)
                            {
                                toCookSlots[i] = null;
                            }
                            if (cookerWindow)
                            {
                                cookerWindow.GetSlotsFromCooker();
                            }
                        }
                        else
                        {
                            // Output is full. activationTime is not advanced, so the unused time
                            // stays available to later slots and later checks.
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Compares only against fuelTime, which covers burned units, not the fuel still waiting in the
    /// slots.
    /// </summary>
    public void CheckFuelTime()
    {
        if (GameManager.Instance.CurrentTime > fuelTime)
        {
            Deactivate();
        }
    }

    /// <summary>
    /// First stacks onto the first slot that holds the same item (Item == compares ids) and is
    /// below GameManager's maxItemStack. Failing that, it fills the first empty slot. Returns false
    /// when neither exists, which makes CheckCook stop cooking that slot.
    /// </summary>
    public bool AddCooked(Item item)
    {
        for (int i = 0; i < cookedSlots.Length; i++)
        {
            if (cookedSlots[i] != null && cookedSlots[i].item && cookedSlots[i].item == item && cookedSlots[i].quantity < GameManager.Instance.maxItemStack)
            {
                cookedSlots[i].quantity++;
                if (cookerWindow)
                {
                    cookerWindow.GetSlotsFromCooker();
                }
                return true;
            }
        }

        for (int i = 0; i < cookedSlots.Length; i++)
        {
            if (cookedSlots[i] == null || !cookedSlots[i].item)
            {
                if (cookedSlots[i] == null)
                {
                    cookedSlots[i] = new ItemQuantity(item, 1);
                }
                else
                {
                    // A slot object without an item is reused in place; its quantity is
                    // incremented rather than set.
                    cookedSlots[i].item = item;
                    cookedSlots[i].quantity++;
                }
                if (cookerWindow)
                {
                    cookerWindow.GetSlotsFromCooker();
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks only for an item, not for a positive quantity.
    /// </summary>
    public bool HaveFuel()
    {
        for (int i = 0; i < fuelSlots.Length; i++)
        {
            if (fuelSlots[i] != null && fuelSlots[i].item)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes one unit from the first fuel slot that yields a burn time and returns that time; the
    /// local fuelTime hides the field. Items that are not Ore, Misc or Block still lose a unit but
    /// give 0, so the search moves on to the next slot. Returns 0 when nothing burnable is found.
    /// </summary>
    public float GetFuel()
    {
        float fuelTime = 0;
        for (int i = 0; i < fuelSlots.Length; i++)
        {
            if (fuelSlots[i] != null && fuelSlots[i].item && fuelSlots[i].quantity > 0)
            {
                ItemQuantity iq = fuelSlots[i];
                if (iq.item is Ore)
                {
                    fuelTime = (iq.item as Ore).fuelTime;
                }
                else if (iq.item is Misc)
                {
                    fuelTime = (iq.item as Misc).fuelTime;
                }
                else if (iq.item is Block)
                {
                    fuelTime = (iq.item as Block).fuelTime;
                }
                iq.quantity--;
                if (iq.quantity == 0)
                {
                    fuelSlots[i] = null;
                }
            }
            if (fuelTime > 0)
            {
                if (cookerWindow)
                {
                    cookerWindow.GetSlotsFromCooker();
                }
                return fuelTime;
            }
        }
        return fuelTime;
    }

    /// <summary>
    /// Total burn time left in the slots, computed without consuming anything. For example, three
    /// ores of 20 and two Misc of 5 give 70.
    /// </summary>
    public float CalculateFuelTime()
    {
        float fuelTime = 0;
        for (int i = 0; i < fuelSlots.Length; i++)
        {
            if (fuelSlots[i] != null && fuelSlots[i].item)
            {
                if (fuelSlots[i].item is Ore)
                {
                    fuelTime += (fuelSlots[i].item as Ore).fuelTime * fuelSlots[i].quantity;
                }
                else if (fuelSlots[i].item is Misc)
                {
                    fuelTime += (fuelSlots[i].item as Misc).fuelTime * fuelSlots[i].quantity;
                }
                else if (fuelSlots[i].item is Block)
                {
                    fuelTime += (fuelSlots[i].item as Block).fuelTime * fuelSlots[i].quantity;
                }
            }
        }

        return fuelTime;
    }

    /// <summary>
    /// Waits the given seconds with Unity's WaitForSeconds, then shuts the cooker down.
    /// </summary>
    IEnumerator DeactivateWithoutFuel(float totalFuel)
    {
        yield return new WaitForSeconds(totalFuel);
        Deactivate();
    }

    /// <summary>
    /// Restarts the shutdown timer from fuelTime plus the fuel now in the slots. An inactive cooker
    /// is left with no timer.
    /// </summary>
    public void RecalculateFuelTime()
    {
        StopAllCoroutines();
        if (worldItem.active)
        {
            StartCoroutine(DeactivateWithoutFuel((float)(fuelTime + CalculateFuelTime() - GameManager.Instance.CurrentTime)));
        }
    }

    /// <summary>
    /// Returns true when it turned the cooker off, otherwise the result of Activate.
    /// </summary>
    public bool ToogleActive()
    {
        if (worldItem.active)
        {
            Deactivate();
            return true;
        }
        return Activate();
    }

    /// <summary>
    /// Drops every occupied slot of all three arrays as a whole-stack pickup. Each one is placed at
    /// the chunk's cached position plus half a unit per grid step of worldItem.x and worldItem.y,
    /// offset by 0.25 to the cell centre, with a random horizontal spread of up to 0.3 and a random
    /// tilt.
    /// </summary>
    public void OnGeneratePickup()
    {
        Vector3 pos = worldItem.chunk.cachedPosition;
        for (int i = 0; i < fuelSlots.Length; i++)
        {
            if (fuelSlots[i] != null && fuelSlots[i].item != null)
            {
                GameObject pickup = Instantiate(GameManager.Instance.pickupBlock, new Vector3(pos.x + worldItem.x * 0.5f + 0.25f + UnityEngine.Random.Range(-0.3f, 0.3f), pos.y + worldItem.y * 0.5f + 0.25f, 0), Quaternion.identity);
                pickup.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(30, -30));

                Pickup pick = pickup.GetComponent<Pickup>();
                pick.Item = fuelSlots[i].item;
                pick.Quantity = fuelSlots[i].quantity;
            }
        }
        for (int i = 0; i < toCookSlots.Length; i++)
        {
            if (toCookSlots[i] != null && toCookSlots[i].item != null)
            {
                GameObject pickup = Instantiate(GameManager.Instance.pickupBlock, new Vector3(pos.x + worldItem.x * 0.5f + 0.25f + UnityEngine.Random.Range(-0.3f, 0.3f), pos.y + worldItem.y * 0.5f + 0.25f, 0), Quaternion.identity);
                pickup.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(30, -30));

                Pickup pick = pickup.GetComponent<Pickup>();
                pick.Item = toCookSlots[i].item;
                pick.Quantity = toCookSlots[i].quantity;
            }
        }
        for (int i = 0; i < cookedSlots.Length; i++)
        {
            if (cookedSlots[i] != null && cookedSlots[i].item != null)
            {
                GameObject pickup = Instantiate(GameManager.Instance.pickupBlock, new Vector3(pos.x + worldItem.x * 0.5f + 0.25f + UnityEngine.Random.Range(-0.3f, 0.3f), pos.y + worldItem.y * 0.5f + 0.25f, 0), Quaternion.identity);
                pickup.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(30, -30));

                Pickup pick = pickup.GetComponent<Pickup>();
                pick.Item = cookedSlots[i].item;
                pick.Quantity = cookedSlots[i].quantity;
            }
        }
    }

    /// <summary>
    /// Format: activationTime and fuelTime as doubles. Then, for each slot of the fuel, to-cook and
    /// cooked arrays in that order, it writes a presence flag, the item's own data and the quantity
    /// as a ushort. LoadFromStream must read in exactly this order.
    /// </summary>
    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write(activationTime);
        writer.Write(fuelTime);
        for (int i = 0; i < fuelSlots.Length; i++)
        {
            if (fuelSlots[i] == null || fuelSlots[i].item == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                fuelSlots[i].item.SaveToStream(writer);
                writer.Write((ushort)fuelSlots[i].quantity);
            }
        }
        for (int i = 0; i < toCookSlots.Length; i++)
        {
            if (toCookSlots[i] == null || toCookSlots[i].item == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                toCookSlots[i].item.SaveToStream(writer);
                writer.Write((ushort)toCookSlots[i].quantity);
            }
        }
        for (int i = 0; i < cookedSlots.Length; i++)
        {
            if (cookedSlots[i] == null || cookedSlots[i].item == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                cookedSlots[i].item.SaveToStream(writer);
                writer.Write((ushort)cookedSlots[i].quantity);
            }
        }

    }

    public void LoadFromStream(BinaryReader reader)
    {
        activationTime = reader.ReadDouble();
        fuelTime = reader.ReadDouble();
        // Slots whose flag is false are skipped and keep whatever they already hold.
        for (int i = 0; i < fuelSlots.Length; i++)
        {
            bool isFull = reader.ReadBoolean();
            if (isFull)
            {
                Item item = ItemFactory.LoadFromStream(reader);
                ushort quantity = reader.ReadUInt16();
                if (fuelSlots[i] == null)
                {
                    fuelSlots[i] = new ItemQuantity(item, quantity);
                }
                else
                {
                    fuelSlots[i].item = item;
                    fuelSlots[i].quantity = quantity;
                }
            }
        }
        for (int i = 0; i < toCookSlots.Length; i++)
        {
            bool isFull = reader.ReadBoolean();
            if (isFull)
            {
                Item item = ItemFactory.LoadFromStream(reader);
                ushort quantity = reader.ReadUInt16();
                if (toCookSlots[i] == null)
                {
                    toCookSlots[i] = new ItemQuantity(item, quantity);
                }
                else
                {
                    toCookSlots[i].item = item;
                    toCookSlots[i].quantity = quantity;
                }
            }
        }
        for (int i = 0; i < cookedSlots.Length; i++)
        {
            bool isFull = reader.ReadBoolean();
            if (isFull)
            {
                Item item = ItemFactory.LoadFromStream(reader);
                ushort quantity = reader.ReadUInt16();
                if (cookedSlots[i] == null)
                {
                    cookedSlots[i] = new ItemQuantity(item, quantity);
                }
                else
                {
                    cookedSlots[i].item = item;
                    cookedSlots[i].quantity = quantity;
                }
            }
        }
        // Outside the map editor, cooking is settled against the restored timestamps and the
        // current game time, then the shutdown timer is restarted.
        if (!SceneDefinitions.Instance.inMapEditor)
        {
            CheckCook();
            RecalculateFuelTime();
        }
    }

    /// <summary>
    /// Clearing cookerWindow lets the next InteractAction open the window again; marking the chunk
    /// makes its changed slots get saved.
    /// </summary>
    public void Closed()
    {
        if (haveSpineAnimation)
        {
            skeleton.state.SetAnimation(0, "close", false);
        }
        worldItem.chunk.MarkToSave();
        cookerWindow = null;
    }
}
