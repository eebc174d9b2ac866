// Items in the game scene: windows, stacks and slots, hands, world items placed with the mouse and used with E,
// crafting, cooking, pickups and food. Items beyond the starting kit are given as the game gives them (Inventory.AddItem).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class ItemTests
{
	// A chest placed with the mouse, opened with E; the arrows shift-clicked into it stay in it after E closes it;
	// walking away closes it again; the axe breaks it, and its content and the chest itself fly back into the
	// inventory, which the pickup log shows.
	[Fact]
	public void ChestKeepsWhatIsStoredAndSpillsItWhenBroken()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			TestWorld.Flatten(player, 16);
			Inventory inventory = MenuManager.Instance.Inventory;
			inventory.AddItem(ItemDatabase.Instance.items[5200], 1);
			Assert.Equal(5200, MenuManager.Instance.GetHotbar(5).ItemStack.Item.id);

			Runner.Execute("key Alpha5 1");
			Vector2 cell = TestWorld.Place(player, (Misc)ItemDatabase.Instance.items[5200], 1);
			Chest chest = TestWorld.WorldItemAt(cell).GetComponent<Chest>();
			Assert.Null(MenuManager.Instance.GetHotbar(5).ItemStack);

			Runner.Execute("key E 1");
			ChestWindow window = (ChestWindow)MenuManager.Instance.GetWindow("Small Chest");
			Assert.True(world.RunUntil(() => window.isOpen, 5), "E did not open the chest");
			Click(MenuManager.Instance.GetHotbar(4), false, KeyCode.LeftShift);
			Assert.Null(MenuManager.Instance.GetHotbar(4).ItemStack);
			Assert.Equal(30, window.slots.Where(s => s.ItemStack).Sum(s => s.ItemStack.Quantity));

			Runner.Execute("key E 1");
			Assert.False(window.isOpen);
			Assert.Equal(5134, chest.slots[0].item.id);
			Assert.Equal(30, chest.slots[0].quantity);

			Runner.Execute("key E 1");
			Assert.True(world.RunUntil(() => window.isOpen, 5));
			Assert.Equal(30, window.slots[0].ItemStack.Quantity);
			Walk(world, player, cell, 4f);
			Assert.False(window.isOpen);

			Walk(world, player, cell, 1.5f);
			Runner.Execute("key Alpha2 1");
			Runner.Execute("mouse " + cell.x + " " + cell.y);
			Runner.Execute("down Mouse0");
			bool broken = world.RunUntil(() => !chest, 20);
			Runner.Execute("up Mouse0");
			Assert.True(broken, "the axe did not break the chest");

			Assert.True(world.RunUntil(() => Count(inventory, 5134) == 30 && Count(inventory, 5200) == 1, 20), "the spilled items were not picked up");
			Assert.Contains(PickupLogManager.Instance.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text.Contains("Arrow"));
		}
	}

	// V and C open the inventory and the craft window (the hotbar expands for the inventory); Esc closes
	// every open window, and with none open it opens the quit menu, which the next Esc closes. A window dragged by its
	// header is where it was left when the game is played again.
	[Fact]
	public void WindowsOpenWithTheirKeysEscClosesThemAndDraggedOnesStayPut()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			MenuManager menu = MenuManager.Instance;
			Assert.True(menu.GetWindow("Controls").isOpen);
			Runner.Execute("key Escape 1");
			Assert.False(menu.GetWindow("Controls").isOpen);
			Assert.False(menu.GetWindow("Quit Menu").isOpen);

			Runner.Execute("key V 1");
			Runner.Execute("key C 1");
			Assert.True(menu.GetWindow("Inventory").isOpen);
			Assert.True(menu.GetWindow("Craft").isOpen);
			Assert.True(menu.CanChangeHotItems);
			Runner.Execute("key Escape 1");
			Assert.False(menu.GetWindow("Inventory").isOpen);
			Assert.False(menu.GetWindow("Craft").isOpen);
			Assert.False(menu.GetWindow("Quit Menu").isOpen);
			Assert.False(menu.CanChangeHotItems);

			Runner.Execute("key Escape 1");
			Assert.True(menu.GetWindow("Quit Menu").isOpen);
			Runner.Execute("key Escape 1");
			Assert.False(menu.GetWindow("Quit Menu").isOpen);

			Runner.Execute("key I 1");
			Window inventory = menu.GetWindow("Inventory");
			Assert.True(inventory.isOpen);
			Vector3 from = inventory.transform.position;
			Runner.Execute("drag Inventory Header 120 -40");
			Assert.False(menu.Dragging);
			Vector3 moved = inventory.transform.position;
			Assert.Equal(from + new Vector3(120f, -40f), moved);

			Runner.Run(new System.IO.StringReader("quit"));
			world.StartGame();
			Assert.Equal(moved, MenuManager.Instance.GetWindow("Inventory").transform.position);
			Assert.False(MenuManager.Instance.GetWindow("Controls").isOpen);
		}
	}

	// With the inventory open, a right click takes half a stack, Ctrl+right one item, a left click
	// puts a stack down or merges it; arrows are refused by a main hotbar slot but taken by the bow's secondary slot;
	// two tools swap places. Keys 1..0 put the slot's items in the hands (not while a stack is dragged). The shirt
	// moved to the cosmetic slot no longer counts for defense; a wrong armour slot refuses it with a message.
	[Fact]
	public void StacksSplitMergeSwapAndEquip()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			MenuManager menu = MenuManager.Instance;
			Inventory inventory = menu.Inventory;
			EntityManager.Hands hands = player.Entity.GetComponent<EntityManager.Hands>();
			Runner.Execute("key Escape 1");
			Runner.Execute("key V 1");
			Runner.Execute("key Alpha1 1");
			Assert.Equal(5189, hands.MainHand.Item.id);
			ItemSlot arrows = menu.GetHotbar(4), first = inventory.slots[0, 0];

			Click(arrows, true);
			Assert.Equal(15, arrows.ItemStack.Quantity);
			Assert.Equal(15, menu.DraggingItem.Quantity);
			Click(first);
			Assert.Null(menu.DraggingItem);
			Assert.Equal(15, first.ItemStack.Quantity);
			Click(first, true, KeyCode.LeftControl);
			Assert.Equal(14, first.ItemStack.Quantity);
			Assert.Equal(1, menu.DraggingItem.Quantity);
			Click(first);
			Assert.Null(menu.DraggingItem);
			Assert.Equal(15, first.ItemStack.Quantity);

			Click(arrows);
			Click(first);
			Assert.Null(menu.DraggingItem);
			Assert.Null(arrows.ItemStack);
			Assert.Equal(30, first.ItemStack.Quantity);

			Click(first);
			Click(menu.GetHotbar(4));
			Assert.Null(menu.GetHotbar(4).ItemStack);
			Assert.Equal(30, menu.DraggingItem.Quantity);
			Runner.Execute("key Alpha3 1");
			Assert.Equal(5189, hands.MainHand.Item.id);
			Click(menu.GetSecondaryHotbar(3));
			Assert.Null(menu.DraggingItem);
			Assert.Equal(5134, menu.GetSecondaryHotbar(3).ItemStack.Item.id);

			Click(menu.GetHotbar(1));
			Click(menu.GetHotbar(2));
			Assert.Equal(5188, menu.DraggingItem.Item.id);
			Click(menu.GetHotbar(1));
			Assert.Equal(5188, menu.GetHotbar(1).ItemStack.Item.id);
			Assert.Equal(5189, menu.GetHotbar(2).ItemStack.Item.id);

			Runner.Execute("key Alpha3 1");
			Assert.Equal(5001, hands.MainHand.Item.id);
			Assert.Equal(5134, hands.SecondaryHand.Item.id);
			Assert.True(menu.GetHotbar(3).hotbarItem.selection.activeSelf);
			Runner.Execute("key Alpha2 1");
			Assert.Equal(5189, hands.MainHand.Item.id);
			Assert.Null(hands.SecondaryHand);
			Assert.False(menu.GetHotbar(3).hotbarItem.selection.activeSelf);

			EntityManager.EntityInfo info = player.Entity.GetComponent<EntityManager.EntityInfo>();
			Assert.Equal(2, info.Defense);
			Click(inventory.chestEquip);
			Click(inventory.pantsEquip);
			Assert.Equal(5142, menu.DraggingItem.Item.id);
			Runner.Execute("frames 30");
			Assert.Contains(MessageManager.Instance.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text == "Only Pants Armor goes here");
			Click(inventory.chestVisual);
			Assert.Null(menu.DraggingItem);
			Assert.Null(inventory.GetChestEquip());
			Assert.Equal(5142, inventory.GetChestVisual().id);
			Assert.Equal(1, info.Defense);
		}
	}

	// C opens hand crafting with its own recipes; a recipe can be made only with its
	// ingredients, which the craft takes from the inventory. The crafting table made so is placed facing left (A before
	// the click), and E on it opens the craft window with the table's longer list, which E closes again.
	[Fact]
	public void CraftsByHandAndAtACraftingTable()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Inventory inventory = MenuManager.Instance.Inventory;
			CraftWindow craft = (CraftWindow)MenuManager.Instance.GetWindow("Craft");
			Runner.Execute("key Escape 1");
			Runner.Execute("key C 1");
			Assert.True(craft.isOpen);
			Assert.Equal("Crafting", craft.headerText.text);
			Assert.Equal(5, craft.recipesList.recipes.Count);
			UnityEngine.UI.Button table = RecipeButton(craft, "Crafting Table");
			Assert.False(table.interactable);

			inventory.AddItem(ItemDatabase.Instance.items[4], 5);
			Runner.Execute("frames 2");
			Assert.True(table.interactable);
			table.OnPointerClick(new PointerEventData(EventSystem.current));
			Assert.Equal(1, Count(inventory, 4));
			Assert.Equal(1, Count(inventory, 5202));
			Assert.False(table.interactable);
			Runner.Execute("key C 1");
			Assert.False(craft.isOpen);

			Runner.Execute("key Alpha6 1");
			Assert.Equal(5202, MenuManager.Instance.hands.MainHand.Item.id);
			Runner.Execute("key A 1");
			Vector2 cell = TestWorld.Place(player, (Misc)ItemDatabase.Instance.items[5202], 1);
			WorldItem placed = TestWorld.WorldItemAt(cell);
			Assert.Equal(SideDirection.Left, placed.Side);
			Assert.True(placed.transform.localScale.x < 0f);

			Runner.Execute("key E 1");
			Assert.True(craft.isOpen);
			Assert.Equal("Crafting Table", craft.headerText.text);
			Assert.Equal(placed.GetComponent<CraftingTable>().items.Count, craft.recipesList.recipes.Count);
			Assert.True(craft.recipesList.recipes.Count > 5);
			Runner.Execute("key E 1");
			Assert.False(craft.isOpen);
		}
	}

	static UnityEngine.UI.Button RecipeButton(CraftWindow craft, string name)
	{
		return craft.recipesList.recipes.Single(r => r.itemName.text == name).craftButton;
	}

	// With the cooker's window open (E), food is refused by the fuel slot; coal goes to
	// the fuel and raw meat to the food slots; the cooker takes them when its window closes, so once it is opened
	// again "Light Fire" lights it, and after the meat's cooking time (game clock) cooked meat is in the cooked slot
	// and the raw meat is gone, in the window and in the cooker it closes back into, while the coal burns on.
	[Fact]
	public void CookerCooksFoodWithFuel()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			MenuManager menu = MenuManager.Instance;
			Inventory inventory = menu.Inventory;
			Runner.Execute("key Escape 1");
			inventory.AddItem(ItemDatabase.Instance.items[5201], 1);
			inventory.AddItem(ItemDatabase.Instance.items[3001], 1);
			inventory.AddItem(ItemDatabase.Instance.items[5120], 1);
			Runner.Execute("key Alpha5 1");
			Vector2 cell = TestWorld.Place(player, (Misc)ItemDatabase.Instance.items[5201], 1);
			WorldItem cooker = TestWorld.WorldItemAt(cell);

			Runner.Execute("key E 1");
			CookerWindow window = (CookerWindow)menu.GetWindow("Cooker");
			Assert.True(world.RunUntil(() => window.isOpen, 5), "E did not open the cooker");
			Click(menu.GetHotbar(7));
			Click(window.fuel[0]);
			Assert.Null(window.fuel[0].ItemStack);
			Click(window.toCook[0]);
			Click(menu.GetHotbar(6));
			Click(window.fuel[0]);
			Assert.Null(menu.DraggingItem);
			Assert.Equal(3001, window.fuel[0].ItemStack.Item.id);
			Assert.Equal(5120, window.toCook[0].ItemStack.Item.id);
			Assert.False(window.button.interactable);
			Runner.Execute("key E 1");
			Assert.False(window.isOpen);
			Runner.Execute("key E 1");
			Assert.True(world.RunUntil(() => window.isOpen, 5));
			Assert.True(window.button.interactable);

			Assert.False(cooker.active);
			Runner.Execute("click LightFire");
			Assert.True(cooker.active);
			Assert.Equal("Put Out Fire", window.buttonText.text);
			Assert.True(world.RunUntil(() => window.cooked[0].ItemStack, 60), "nothing was cooked");
			Assert.Equal(5121, window.cooked[0].ItemStack.Item.id);
			Runner.Execute("frames 1");
			Assert.Null(window.toCook[0].ItemStack);
			Assert.True(cooker.active);
			Runner.Execute("key E 1");
			Cooker kept = cooker.GetComponent<Cooker>();
			Assert.Null(kept.toCookSlots[0]);
			Assert.Equal(5121, kept.cookedSlots[0].item.id);
		}
	}

	// E on an apple tree drops its apples and leaves a bare tree; the apples fly into the inventory
	// and the pickup log shows them; the apple's hotbar key eats one, which fills the hunger.
	[Fact]
	public void FruitTreeIsHarvestedAndTheFruitEaten()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Inventory inventory = MenuManager.Instance.Inventory;
			Runner.Execute("key Escape 1");
			inventory.AddItem(ItemDatabase.Instance.items[5206], 1);
			Runner.Execute("key Alpha5 1");
			Vector2 cell = TestWorld.Place(player, (Misc)ItemDatabase.Instance.items[5206], 2);
			Runner.Execute("key Alpha1 1");

			Runner.Execute("key E 1");
			Assert.Equal(5207, TestWorld.WorldItemAt(cell).misc.id);
			Assert.True(world.RunUntil(() => UnityEngine.Object.FindObjectsOfType(typeof(Pickup)).Length == 0, 20), "the apples were not picked up");
			Assert.True(Count(inventory, 5122) >= 2);
			Assert.Contains(PickupLogManager.Instance.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text.Contains("Apple"));

			EntityManager.EntityInfo info = player.Entity.GetComponent<EntityManager.EntityInfo>();
			int apples = Count(inventory, 5122);
			float hunger = info.HungerPercentage;
			Assert.True(hunger < 1f);
			Assert.Equal(5122, MenuManager.Instance.GetHotbar(5).ItemStack.Item.id);
			Runner.Execute("key Alpha5 1");
			Assert.True(world.RunUntil(() => Count(inventory, 5122) == apples - 1, 5), "the apple was not eaten");
			Assert.True(info.HungerPercentage > hunger);
		}
	}

	// A torch picked up from the hotbar with the inventory open is placed straight from the dragged stack;
	// it starts lit and lights the blocks around it in the night, and E puts it out and lights it again.
	[Fact]
	public void TorchPlacedFromADraggedStackIsToggledWithE()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			MenuManager menu = MenuManager.Instance;
			Runner.Execute("key Escape 1");
			menu.Inventory.AddItem(ItemDatabase.Instance.items[5203], 2);
			Runner.Execute("key V 1");
			Click(menu.GetHotbar(5));
			Assert.Equal(5203, menu.hands.MainHand.Item.id);
			Vector2 cell = TestWorld.Place(player, (Misc)ItemDatabase.Instance.items[5203], 1);
			Assert.Equal(1, menu.DraggingItem.Quantity);
			Click(menu.GetHotbar(5));
			Runner.Execute("key V 1");

			WorldItem torch = TestWorld.WorldItemAt(cell);
			Assert.True(torch.active);
			Vector2i at = Planet.Instance.GetPlanetCoordinates(cell);
			Func<float> near = () => Enumerable.Range(-2, 5).SelectMany(dx => Enumerable.Range(-2, 5).Select(dy => TestWorld.Face(new Vector2i(at.x + dx, at.y + dy)))).Max();
			Assert.True(world.RunUntil(() => near() > 0.3f, 10), "the torch lights no block around it");
			float lit = near();
			Runner.Execute("key E 1");
			Assert.False(torch.active);
			Assert.True(world.RunUntil(() => near() < lit / 2f, 10), "the blocks stay lit");
			Runner.Execute("key E 1");
			Assert.True(torch.active);
		}
	}

	// A click on a slot as the event system gives it, with a key held (Shift, Ctrl) since the frame before, if any.
	static void Click(ItemSlot slot, bool right = false, KeyCode held = KeyCode.None)
	{
		if (held != KeyCode.None)
			Runner.Execute("down " + held);
		PointerEventData click = new PointerEventData(EventSystem.current);
		click.button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left;
		slot.OnPointerClick(click);
		Runner.Execute(held != KeyCode.None ? "up " + held : "frames 1");
	}

	// Walks (A/D) away from or towards the point until the player is distance from it (in x).
	static void Walk(TestWorld world, PlayerCharacter player, Vector2 point, float distance)
	{
		Func<float> away = () => Mathf.Abs(player.transform.position.x - point.x);
		bool further = away() < distance;
		KeyCode key = (player.transform.position.x < point.x) == further ? KeyCode.A : KeyCode.D;
		Runner.Execute("down " + key);
		bool reached = world.RunUntil(() => further ? away() >= distance : away() <= distance, 10);
		Runner.Execute("up " + key);
		Runner.Frames(30);
		Assert.True(reached, "the player could not walk there");
	}

	static int Count(Inventory inventory, int id)
	{
		return inventory.slots.Cast<ItemSlot>().Concat(inventory.hotbarSlots).Concat(inventory.secondaryHotbarSlots)
			.Select(s => s.ItemStack).Where(s => s && s.Item.id == id).Sum(s => s.Quantity);
	}
}
