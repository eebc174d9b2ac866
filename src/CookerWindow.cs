/*
 * Shows a cooker's fuel, to-cook and cooked slots as UI item stacks and drives its fire button.
 * Open copies the cooker's slots into the window, and while the fire is lit a coroutine ticks the
 * cooker once a second. Close puts a dragged item back in its empty starting parent and, a frame
 * later, copies the window's stacks back into the cooker and recalculates fuel time. Reading
 * indexes the window arrays by the cooker's lengths and writing does the reverse, so each pair of
 * arrays must have the same length.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CookerWindow : Window {

    public ItemStack itemPrefab;
    public Text headerText;

    public Button button;
    public Text buttonText;
    private Cooker cooker;

    public ItemSlot[] fuel = new ItemSlot[0];
    public ItemSlot[] toCook = new ItemSlot[0];
    public ItemSlot[] cooked = new ItemSlot[0];

    public void Open(string title, Cooker cooker, bool active) {
        SetTitle(title);
        this.cooker = cooker;

        UpdateButton();

        // Runs before GetSlotsFromCooker, so the window shows the slots as they are after the
        // cooker's check.
        cooker.CheckCook();

        GetSlotsFromCooker();

        cooker.cookerWindow = this;
        GameManager.Instance.RegisterOpenWindow(this, cooker.transform.position);
        Open(false);

        // The tick loop starts here only if the fire is already lit; ToogleActive starts it
        // otherwise.
        if (cooker.worldItem.active) {
            StartCoroutine(CheckCook());
        }
    }

    public override void Close() {
        StopAllCoroutines();
        GameManager.Instance.UnregisterOpenWindow(this);
        Close(false);

        // An item still being dragged is put back at the origin of its starting parent when that
        // parent is empty, and the drag is cleared.
        if (MenuManager.Instance.DraggingItem && MenuManager.Instance.DraggingItem.startParent.childCount == 0) {
            MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.DraggingItem.startParent);
            MenuManager.Instance.DraggingItem.transform.localPosition = Vector3.zero;

            MenuManager.Instance.DraggingItem = null;
        }

        SetSlotsToCooker();

        // Unity's bool test is false for a destroyed cooker as well as for null.
        if (cooker) { cooker.Closed(); }
    }

    public void UpdateButton() {
        if (cooker.worldItem.active) {
            buttonText.text = LanguageManager.Instance.GetLanguageString("Put Out Fire");
        }
        else {
            buttonText.text = LanguageManager.Instance.GetLanguageString("Light Fire");
        }
        // A lit fire can always be put out, but an unlit one needs fuel, so with no fire and no
        // fuel the button is disabled.
        button.interactable = cooker.worldItem.active || cooker.HaveFuel();
    }

    IEnumerator CheckCook() {

        // Each pass waits 1 s, then lets the cooker advance cooking and fuel; the fire is tested
        // before every wait, so the loop ends within a second of it going out.
        while (cooker.worldItem.active) {
            yield return new WaitForSeconds(1f);
            cooker.CheckCook();
            cooker.CheckFuelTime();
        }
    }

    /// <summary>
    /// For each cooker slot holding an item, the stack already in the matching window slot is
    /// updated or a new one is made from itemPrefab; for a null or empty cooker slot any shown
    /// stack is destroyed. The same steps repeat for the three slot kinds.
    /// </summary>
    public void GetSlotsFromCooker() {

        for (int i = 0; i < cooker.fuelSlots.Length; i++) {
            ItemStack stack = fuel[i].ItemStack;

            if (cooker.fuelSlots[i] != null && cooker.fuelSlots[i].item) {
                if (stack == null) {
                    // The new stack is scaled to one under the window, then moved into the slot
                    // with worldPositionStays false so it keeps that scale and sits at the slot's
                    // origin.
                    ItemStack newStack = Instantiate(itemPrefab, fuel[i].transform.position, Quaternion.identity);

                    newStack.transform.SetParent(transform);
                    newStack.transform.localScale = Vector3.one;

                    newStack.transform.SetParent(fuel[i].transform, false);

                    newStack.transform.localPosition = Vector3.zero;

                    newStack.Item = cooker.fuelSlots[i].item;
                    newStack.Quantity = cooker.fuelSlots[i].quantity;

                }
                else {
                    stack.Item = cooker.fuelSlots[i].item;
                    stack.Quantity = cooker.fuelSlots[i].quantity;
                }
            }
            else {
                if (fuel[i].ItemStack != null) { Destroy(fuel[i].ItemStack.gameObject); }
            }
        }

        for (int i = 0; i < cooker.toCookSlots.Length; i++) {
            ItemStack stack = toCook[i].ItemStack;

            if (cooker.toCookSlots[i] != null && cooker.toCookSlots[i].item) {
                if (stack == null) {
                    ItemStack newStack = Instantiate(itemPrefab, toCook[i].transform.position, Quaternion.identity);

                    newStack.transform.SetParent(transform);
                    newStack.transform.localScale = Vector3.one;

                    newStack.transform.SetParent(toCook[i].transform, false);

                    newStack.transform.localPosition = Vector3.zero;

                    newStack.Item = cooker.toCookSlots[i].item;
                    newStack.Quantity = cooker.toCookSlots[i].quantity;

                }
                else {
                    stack.Item = cooker.toCookSlots[i].item;
                    stack.Quantity = cooker.toCookSlots[i].quantity;
                }
            }
            else {
                if (toCook[i].ItemStack != null) { Destroy(toCook[i].ItemStack.gameObject); }
            }
        }

        for (int i = 0; i < cooker.cookedSlots.Length; i++) {
            ItemStack stack = cooked[i].ItemStack;

            if (cooker.cookedSlots[i] != null && cooker.cookedSlots[i].item) {
                if (stack == null) {
                    ItemStack newStack = Instantiate(itemPrefab, cooked[i].transform.position, Quaternion.identity);

                    newStack.transform.SetParent(transform);
                    newStack.transform.localScale = Vector3.one;

                    newStack.transform.SetParent(cooked[i].transform, false);

                    newStack.transform.localPosition = Vector3.zero;

                    newStack.Item = cooker.cookedSlots[i].item;
                    newStack.Quantity = cooker.cookedSlots[i].quantity;
                }
                else {
                    stack.Item = cooker.cookedSlots[i].item;
                    stack.Quantity = cooker.cookedSlots[i].quantity;
                }
            }
            else {
                if (cooked[i].ItemStack != null) { Destroy(cooked[i].ItemStack.gameObject); }
            }
        }

    }

    public void SetSlotsToCooker() {
        StartCoroutine(DoSetSlotsToCooker());
    }

    private IEnumerator DoSetSlotsToCooker() {

        // Waiting one frame lets objects passed to Destroy during this frame be removed before the
        // slots are read.
        yield return null;

        // The cooker may have been destroyed during that frame.
        if (cooker) {
            ItemStack stack;

            for (int i = 0; i < fuel.Length; i++) {
                stack = fuel[i].ItemStack;
                // Here and in the two loops below, a stack with an item updates the cooker's entry
                // in place or creates one (3 of an item writes quantity 3 to slot i), while an
                // empty window slot sets the entry to null.
                if (stack && stack.Item) {

                    if (cooker.fuelSlots[i] == null) {
                        cooker.fuelSlots[i] = new ItemQuantity(stack.Item, stack.Quantity);
                    }
                    else {
                        cooker.fuelSlots[i].item = stack.Item;
                        cooker.fuelSlots[i].quantity = stack.Quantity;
                    }
                }
                else {
                    cooker.fuelSlots[i] = null;
                }
            }

            for (int i = 0; i < toCook.Length; i++) {
                stack = toCook[i].ItemStack;
                if (stack && stack.Item) {

                    if (cooker.toCookSlots[i] == null) {
                        cooker.toCookSlots[i] = new ItemQuantity(stack.Item, stack.Quantity);
                    }
                    else {
                        cooker.toCookSlots[i].item = stack.Item;
                        cooker.toCookSlots[i].quantity = stack.Quantity;
                    }
                }
                else {
                    cooker.toCookSlots[i] = null;
                }
            }

            for (int i = 0; i < cooked.Length; i++) {
                stack = cooked[i].ItemStack;
                if (stack && stack.Item) {

                    if (cooker.cookedSlots[i] == null) {
                        cooker.cookedSlots[i] = new ItemQuantity(stack.Item, stack.Quantity);
                    }
                    else {
                        cooker.cookedSlots[i].item = stack.Item;
                        cooker.cookedSlots[i].quantity = stack.Quantity;
                    }
                }
                else {
                    cooker.cookedSlots[i] = null;
                }
            }

            // Fuel may have changed, so fuel time is recalculated and the button rechecked;
            // removing the last fuel from an unlit cooker disables it.
            cooker.RecalculateFuelTime();
            UpdateButton();
        }
    }

    public void SetTitle(string title) {
        headerText.text = title;
    }

    public void ToogleActive() {
        // When the toggle returns true the tick loop is restarted, with all coroutines stopped
        // first so only one loop runs.
        if (cooker.ToogleActive()) {
            StopAllCoroutines();
            StartCoroutine(CheckCook());
        }
        UpdateButton();
    }
}
