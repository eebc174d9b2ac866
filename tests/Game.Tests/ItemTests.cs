// Items in the game scene: windows, stacks and slots, hands, blocks mined and placed, world items placed with the
// mouse and used with E, crafting, cooking, pickups and food. Items beyond the starting kit are given as the game
// gives them (Inventory.AddItem); slots are clicked by name through the host's click (Slot(Clone)#N for the grid's).
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemTests
{
	// A new character is greeted by the controls window, which Esc closes; V and C open the inventory and the craft
	// window, whose slots take stacks then; Esc closes every open window, and with none open it opens the quit menu.
	[Fact]
	public void ControlsShowOnFirstPlayAndEscClosesWindows()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			MenuManager menu = MenuManager.Instance;
			Assert.Contains("Controls Title", TestWorld.Screen());
			// The first Escape only closes the controls window; the next one closes both open
			// windows, and only a third, with nothing open, reaches the quit menu.
			Run("key Escape 1;key V 1;key C 1");
			Assert.True(menu.GetWindow("Inventory").isOpen && menu.GetWindow("Craft").isOpen && menu.CanChangeHotItems);
			Run("key Escape 1");
			Assert.DoesNotContain(menu.windows.Values, w => w.isOpen);
			Run("key Escape 1");
			Assert.True(menu.GetWindow("Quit Menu").isOpen);
		}
	}

	// A window dragged by its header is where it was left when the game is played again, and the controls window
	// no longer opens.
	[Fact]
	public void DraggedWindowStaysPutInTheNextGame()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			Transform inventory = MenuManager.Instance.GetWindow("Inventory").transform;
			Vector3 moved = inventory.position + new Vector3(120f, -40f);
			Run("key I 1;drag Inventory Header 120 -40");
			Assert.Equal(moved, inventory.position);
			// Quitting ends this game, so the next StartGame begins from what it kept: the moved
			// window and the controls window already seen.
			Runner.Run(new System.IO.StringReader("quit"));
			world.StartGame();
			Assert.Equal(moved, MenuManager.Instance.GetWindow("Inventory").transform.position);
			Assert.DoesNotContain("Controls Title", TestWorld.Screen());
		}
	}

	// With the inventory open, a right click takes half a stack, with Ctrl one item; a left click puts a stack down
	// or merges it with the same items; a tool put on another swaps them.
	[Fact]
	public void StacksSplitMergeAndSwap()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			MenuManager menu = MenuManager.Instance;
			ItemSlot arrows = menu.GetHotbar(4), first = menu.GetSecondaryHotbar(5), second = menu.GetSecondaryHotbar(6);
			Run("key Escape 1;key V 1");
			// The arrow stack holds 30. The right click lifts 15, which go into first; Ctrl with
			// the right button takes one back, leaving 14, and that one goes into second.
			Click(arrows, true);
			Click(first);
			Click(first, true, KeyCode.LeftControl);
			Assert.Equal(14, first.ItemStack.Quantity);
			Click(second);
			// The 14 picked up and dropped on the single arrow merge into 15 and leave first
			// empty.
			Click(first);
			Click(second);
			Assert.Null(first.ItemStack);
			Assert.Equal(15, second.ItemStack.Quantity);
			// Hotbar 1 holds the pickaxe (5189); dropped on the tool in hotbar 2, it swaps places
			// with it.
			Click(menu.GetHotbar(1));
			Click(menu.GetHotbar(2));
			Assert.Equal(5189, menu.GetHotbar(2).ItemStack.Item.id);
		}
	}

	// A full stack of stone on the cursor takes no more: Ctrl with the right button on another stack of stone leaves
	// both as they were, and the stone merged and put down is all there.
	[Fact]
	public void FullDraggedStackTakesNoMore()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			MenuManager menu = MenuManager.Instance;
			// The count of exactly 149 at the end shows that the refused take and the merge lost
			// or doubled no stone.
			Give(2, 149);
			Run("key Escape 1;key V 1");
			Click(menu.GetHotbar(5));
			Click(menu.GetHotbar(6), true, KeyCode.LeftControl);
			Click(menu.GetHotbar(6));
			Click(menu.GetHotbar(5));
			Assert.Equal(149, Count(2));
		}
	}

	// Half a stack split onto the cursor goes into a free slot when V closes the inventory.
	[Fact]
	public void SplitHalfGoesToAFreeSlotOnClose()
	{
		// The log is gathered around the whole game, so an exception thrown while the dragged
		// stack is put back fails the test even if the state looks right.
		string log = TestWorld.Log(() =>
		{
			using (TestWorld world = new TestWorld())
			{
				world.StartGame();
				Run("key Escape 1;key V 1");
				Click(MenuManager.Instance.GetHotbar(4), true);
				Run("key V 1");
				Assert.Null(MenuManager.Instance.DraggingItem);
				// Count sees no dragged stack, so 30, the whole arrow stack, means the split half
				// went back into a slot.
				Assert.Equal(30, Count(5134));
			}
		});
		Assert.DoesNotContain("Exception:", log);
	}

	// Keys 1..0 and a click on a hotbar slot put its items in the hands, the bow with the arrows of the slot beside
	// it; a main slot refuses arrows, and the hands do not change while a stack is dragged.
	[Fact]
	public void HotbarPutsItsItemsInTheHands()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			MenuManager menu = MenuManager.Instance;
			// Alpha2 moves the selection off hotbar 1, so the click on hotbar 1 is what brings the
			// pickaxe back to the main hand.
			Run("key Escape 1;key Alpha2 1");
			Click(menu.GetHotbar(1));
			Assert.Equal(5189, menu.hands.MainHand.Item.id);
			Run("key V 1");
			Click(menu.GetHotbar(4));
			// Hotbar 5 refuses the arrows, so they stay on the cursor, and Alpha3 must leave the
			// hands as they were.
			Click(menu.GetHotbar(5));
			Run("key Alpha3 1");
			Assert.Equal(5134, menu.DraggingItem.Item.id);
			Assert.Equal(5189, menu.hands.MainHand.Item.id);
			// The arrows go into the secondary slot beside the bow (5001) in hotbar 3, which
			// Alpha3 then takes up together with them.
			Click(menu.GetSecondaryHotbar(3));
			Run("key V 1;key Alpha3 1");
			Assert.True(menu.hands.MainHand.Item.id == 5001 && menu.hands.SecondaryHand.Item.id == 5134);
		}
	}

	// The shirt put on the cosmetic chest slot no longer counts for defense; the pants slot refuses it with a message.
	[Fact]
	public void ArmourGoesOnlyInItsSlot()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			Inventory inventory = MenuManager.Instance.Inventory;
			Run("key Escape 1;key V 1");
			// The shirt (5142) is lifted from the chest slot; the pants slot refuses it, and it
			// stays on the cursor for the cosmetic slot.
			Click(inventory.chestEquip);
			Click(inventory.pantsEquip);
			Assert.Contains("Text: Only Pants Armor goes here", TestWorld.Screen());
			Click(inventory.chestVisual);
			Assert.Equal(5142, inventory.GetChestVisual().id);
			Assert.Contains("Defense: 1", TestWorld.Screen());
		}
	}

	// The pickaxe mines a floor block (left button) and a wall behind the player (right button), and their drops
	// are picked up; a block in hand goes in front (left button) and behind (right button).
	[Fact]
	public void MinesAndPlacesBlocks()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Planet region = Planet.Instance;
			Vector2i c = region.GetPlanetCoordinates(player.transform.position);
			// The floor is two cells right of the player's cell and one below; the wall is two
			// left and one above.
			Vector2i floor = new Vector2i(c.x + 2, c.y - 1), wall = new Vector2i(c.x - 2, c.y + 1);
			Run("key Escape 1;key Alpha1 1");
			// GetBlock with true reads the back layer, which the right button works on.
			Assert.True(Hold(world, "Mouse0", floor, () => region.GetBlock(floor.x, floor.y) == BlockID.Air), "the floor was not mined");
			Assert.True(Hold(world, "Mouse1", wall, () => region.GetBlock(wall.x, wall.y, true) == BlockID.Air), "the wall was not mined");
			// The drop must land in hotbar 5 and the swing must end before Alpha5 can take the
			// mined block into the hand.
			world.RunUntil(() => MenuManager.Instance.GetHotbar(5).ItemStack && MenuManager.Instance.hands.CanChangeHandItem(), 10);
			Run("key Alpha5 1");
			Assert.True(Hold(world, "Mouse0", floor, () => region.GetBlock(floor.x, floor.y) != BlockID.Air));
			Assert.True(Hold(world, "Mouse1", wall, () => region.GetBlock(wall.x, wall.y, true) != BlockID.Air));
		}
	}

	// The hoe plows the ground under the mouse; a tree planted beside the player falls to the axe and its wood is
	// picked up.
	[Fact]
	public void PlowsAndChopsATree()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			// Four cells right of the flattened spot and one down is ground; it is made dirt so
			// that the hoe can plow it.
			Vector2i field = TestWorld.Flatten(player, 8) + new Vector2i(4, -1);
			Planet.Instance.SetBlock(field.x, field.y, BlockID.Dirt, false, true);
			// Given items take the free hotbar slots from 5 on, in order: the tree goes to 5 and
			// the hoe (5002) to 6, as the keys below rely on.
			Misc tree = (Misc)Give(5205);
			Give(5002);
			Run("key Escape 1;key Alpha5 1");
			WorldItem planted = TestWorld.WorldItemAt(TestWorld.Place(player, tree, 1));
			Run("key Alpha6 1");
			Assert.True(Hold(world, "Mouse0", field, () => Planet.Instance.GetCoverage(field.x, field.y) == CoverageID.PlowedDirt), "not plowed");
			Assert.True(world.RunUntil(MenuManager.Instance.hands.CanChangeHandItem, 10));
			Run("key Alpha2 1");
			// A destroyed Unity object compares as false, so !planted holds once the tree is
			// felled.
			Assert.True(Hold(world, "Mouse0", Planet.Instance.GetPlanetCoordinates(planted.transform.position), () => !planted), "not chopped");
			Assert.True(world.RunUntil(() => Count(4) > 0, 20), "no wood picked up");
		}
	}

	// E on a placed chest opens it; the pickaxe taken from hotbar slot 1 to grid slot 12 and on to chest slot 3, and
	// three stacks shift-clicked into it, the player standing still, are in it in the next game. The axe breaks it,
	// and its content and the chest itself fly back into the inventory.
	[Fact]
	public void ChestKeepsWhatIsStoredAndSpillsItWhenBroken()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			// Of the two chests, one is placed and the other stays in hotbar 5, to be
			// shift-clicked into the placed one.
			Misc misc = (Misc)Give(5200, 2);
			Run("key Escape 1;key Alpha5 1");
			Vector2 cell = TestWorld.Place(player, misc, 1);
			Window window = MenuManager.Instance.GetWindow("Small Chest");
			Run("key E 1");
			Assert.True(world.RunUntil(() => window.isOpen, 5), "E did not open the chest");
			Run("key V 1;click Hotbar1;click Slot(Clone)#12");
			Assert.Equal(5189, MenuManager.Instance.Inventory.slots[0, 11].ItemStack.Item.id);
			// the grid's 40 slots come before the chest's
			Run("click Slot(Clone)#12;click Slot(Clone)#43");
			Vector3 at = player.transform.position;
			// Chest slots 1, 2 and 4 take the arrows, the bow and the spare chest, in this order,
			// around the pickaxe already in slot 3.
			foreach (int slot in new[] { 4, 3, 5 })
				Click(MenuManager.Instance.GetHotbar(slot), false, KeyCode.LeftShift);
			Assert.True(window.isOpen && player.transform.position == at, "the player stepped back");
			// E with the mouse on the chest closes it before the quit.
			Run("mouse " + cell.x + " " + cell.y + ";key E 1");
			Runner.Run(new System.IO.StringReader("quit"));
			world.StartGame();
			Assert.True(world.RunUntil(() => TestWorld.WorldItemAt(cell), 20), "the chest was not loaded");
			Chest chest = TestWorld.WorldItemAt(cell).GetComponent<Chest>();
			Assert.Equal(new[] { 5134, 5001, 5189, 5200 }, chest.slots.Take(4).Select(s => s == null || s.item == null ? 0 : s.item.id));
			Run("key Alpha2 1");
			Assert.True(Hold(world, "Mouse0", Planet.Instance.GetPlanetCoordinates(cell), () => !chest), "not broken");
			// The two chests are the spare one stored in it and the broken one itself; the 30
			// arrows and the pickaxe come back with them.
			Assert.True(world.RunUntil(() => Count(5134) == 30 && Count(5189) == 1 && Count(5200) == 2, 20), "the spilled items were not picked up");
		}
	}

	// With the cooker's window open (E) the fuel slot refuses food; coal goes to the fuel and 100 raw meat (a full
	// stack and one) to the food slots; "Light Fire" lights the cooker, and put out at once it cooks nothing however
	// long it stands; lit again, after the meat's cooking time cooked meat is in the cooked slot, and with the time
	// sped up (admin F7) all is cooked, a full stack and one, in the window and in the cooker it closes back into.
	[Fact]
	public void CookerCooksFoodWithFuel()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			MenuManager menu = MenuManager.Instance;
			Misc misc = (Misc)Give(5201);
			// Hotbar 5 gets the cooker, 6 the 20 coal, and 7 and 8 the meat as 99 and 1, since a
			// stack holds 99 meat; the clicks below take the slots so.
			Give(3001, 20);
			Give(5120, 100);
			Run("key Escape 1;key Alpha5 1");
			Vector2 cell = TestWorld.Place(player, misc, 1);
			WorldItem cooker = TestWorld.WorldItemAt(cell);
			CookerWindow window = (CookerWindow)menu.GetWindow("Cooker");
			string e = "mouse " + cell.x + " " + cell.y + ";key E 1";
			Run(e);
			world.RunUntil(() => window.isOpen, 5);
			Click(menu.GetHotbar(7));
			Click(window.fuel[0]);
			Assert.Null(window.fuel[0].ItemStack);
			Click(window.toCook[0]);
			Click(menu.GetHotbar(8));
			Click(window.toCook[1]);
			Click(menu.GetHotbar(6));
			Click(window.fuel[0]);
			// E twice closes the window and opens it again. The second LightFire puts the fire out
			// at once, and 720 frames with it out must leave the cooked slot empty.
			Run(e + ";" + e + ";frames 20;click LightFire;click LightFire;frames 720;" + e + ";" + e + ";frames 20");
			Assert.Null(window.cooked[0].ItemStack);
			Run("click LightFire");
			Assert.True(cooker.active);
			Assert.True(world.RunUntil(() => window.cooked[0].ItemStack && window.cooked[0].ItemStack.Item.id == 5121, 60), "nothing was cooked");
			// F7 through the admin input speeds the time up, so the rest is cooked within 30
			// seconds.
			TestWorld.Admin("key F7");
			Assert.True(world.RunUntil(() => window.toCook.All(s => !s.ItemStack), 30), "not all was cooked");
			Assert.Equal(new[] { 99, 1 }, window.cooked.Select(s => s.ItemStack ? s.ItemStack.Quantity : 0));
			// Closing the window leaves the cooker's cooked slots, which must match the window's.
			Run(e);
			Assert.Equal(new[] { 99, 1 }, cooker.GetComponent<Cooker>().cookedSlots.Select(s => s.quantity));
		}
	}

	// C opens hand crafting; the crafting table is made only with its wood, which the craft takes from the
	// inventory. The table placed facing left (A before the click) opens with E the craft window with its own longer
	// list, which closes when the player walks away.
	[Fact]
	public void CraftsAndUsesACraftingTable()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			CraftWindow craft = (CraftWindow)MenuManager.Instance.GetWindow("Craft");
			// The first craft finds no wood and makes nothing; with 5 wood, the table takes 4 and
			// leaves 1.
			Run("key Escape 1;key C 1;type CraftSearch Crafting Table;click AllTab;click CraftButton");
			Give(4, 5);
			Run("click CraftButton");
			Assert.True(Count(4) == 1 && Count(5202) == 1);
			// C closes the craft window, Alpha6 takes the table (given after the wood), and A
			// turns the player left before it is placed.
			Run("key C 1;key Alpha6 1;key A 1");
			Vector2 cell = TestWorld.Place(player, (Misc)ItemDatabase.Instance.items[5202], 1);
			Assert.Equal(SideDirection.Left, TestWorld.WorldItemAt(cell).Side);
			Run("key E 1");
			Assert.True(craft.isOpen && craft.recipesList.recipes.Count > 5);
			Walk(world, player, cell, 4f);
			Assert.False(craft.isOpen);
		}
	}

	// E on an apple tree drops its apples and leaves a bare tree, but not out of reach; the apples fly into the
	// inventory and the pickup log shows them; the apple's hotbar key eats one, which fills the hunger.
	[Fact]
	public void FruitTreeIsHarvestedAndTheFruitEaten()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			TestWorld.Flatten(player, 16);
			Misc misc = (Misc)Give(5206);
			Run("key Escape 1;key Alpha5 1");
			Vector2 cell = TestWorld.Place(player, misc, 2);
			// At 4 the tree is out of reach, so E must leave it unharvested (5206).
			Walk(world, player, cell, 4f);
			Run("key Alpha1 1;key E 1");
			Assert.Equal(5206, TestWorld.WorldItemAt(cell).misc.id);
			Walk(world, player, cell, 1f);
			Run("key E 1");
			Assert.Equal(5207, TestWorld.WorldItemAt(cell).misc.id);
			world.RunUntil(() => Count(5122) >= 2, 20);
			// The pickup log line shows the count taken, as "+N Apple".
			Assert.Matches("LogText: \\+\\d+ Apple", TestWorld.Screen());
			float hunger = player.Entity.EntityInfo.HungerPercentage;
			Run("key Alpha5 1");
			Assert.True(world.RunUntil(() => player.Entity.EntityInfo.HungerPercentage > hunger, 5), "the apple was not eaten");
		}
	}

	// A torch picked up from the hotbar with the inventory open is placed straight from the dragged stack; it starts
	// lit and lights the blocks around it in the night, and E puts it out and lights it again.
	[Fact]
	public void TorchPlacedFromADraggedStackIsToggledWithE()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			MenuManager menu = MenuManager.Instance;
			Misc misc = (Misc)Give(5203, 2);
			Run("key Escape 1;key V 1");
			Click(menu.GetHotbar(5));
			Vector2 cell = TestWorld.Place(player, misc, 1);
			Assert.Equal(1, menu.DraggingItem.Quantity);
			Click(menu.GetHotbar(5));
			Run("key V 1;mouse " + cell.x + " " + cell.y);
			WorldItem torch = TestWorld.WorldItemAt(cell);
			Vector2i at = Planet.Instance.GetPlanetCoordinates(cell);
			// This is the brightest face among the 5 by 5 cells around the torch, from -2 to 2
			// each way.
			Func<float> near = () => Enumerable.Range(-2, 5).SelectMany(dx => Enumerable.Range(-2, 5).Select(dy => TestWorld.Face(new Vector2i(at.x + dx, at.y + dy)))).Max();
			Assert.True(torch.active && world.RunUntil(() => near() > 0.3f, 10), "the torch lights no block around it");
			float lit = near();
			Run("key E 1");
			// Put out, the light must fall below half of what the lit torch gave.
			Assert.True(world.RunUntil(() => near() < lit / 2f, 10), "the blocks stay lit");
			Run("key E 1");
			Assert.True(torch.active);
		}
	}

	// A click on the slot by its name, with a key held (Shift, Ctrl) since the frame before, the pointer on the slot, if any.
	static void Click(ItemSlot slot, bool right = false, KeyCode held = KeyCode.None)
	{
		// The pointer goes on the slot and the key goes down one input line before the click, so
		// the click sees the key held.
		if (held != KeyCode.None)
			Run("hover " + slot.name + ";down " + held);
		Runner.Execute("click " + slot.name + (right ? " right" : ""));
		if (held != KeyCode.None)
			Runner.Execute("up " + held);
	}

	// Holds the mouse button on the cell until the condition holds (false after 20 s).
	static bool Hold(TestWorld world, string button, Vector2i cell, Func<bool> done)
	{
		// Cells are half a unit wide, and the extra quarter aims at a cell's middle: cell 3 is at
		// 1.75, within 1.5 to 2.
		Run("mouse " + (cell.x * 0.5f + 0.25f) + " " + (cell.y * 0.5f + 0.25f) + ";down " + button);
		bool held = world.RunUntil(done, 20);
		Run("up " + button);
		return held;
	}

	// Walks (A/D) away from or towards the point until the player is distance from it (in x), the mouse on it again.
	static void Walk(TestWorld world, PlayerCharacter player, Vector2 point, float distance)
	{
		Func<float> away = () => Mathf.Abs(player.transform.position.x - point.x);
		// Nearer than distance means walking away. With the player at x 1, the point at 3 and
		// distance 4, the player is left of it and goes further, so A walks left until they are 4
		// apart.
		bool further = away() < distance;
		string key = (player.transform.position.x < point.x) == further ? "A" : "D";
		Run("down " + key);
		bool reached = world.RunUntil(() => further ? away() >= distance : away() <= distance, 10);
		Run("up " + key + ";frames 30;mouse " + point.x + " " + point.y);
		Assert.True(reached, "the player could not walk there");
	}

	static Item Give(int id, int quantity = 1)
	{
		// The items go where AddItem puts them; the database item is returned for placing.
		Item item = ItemDatabase.Instance.items[id];
		MenuManager.Instance.Inventory.AddItem(item, quantity);
		return item;
	}

	static int Count(int id)
	{
		Inventory inventory = MenuManager.Instance.Inventory;
		// Only the grid, the hotbar and the secondary hotbar count: a dragged stack, chests and
		// armour slots do not, and slots without a stack are skipped.
		return inventory.slots.Cast<ItemSlot>().Concat(inventory.hotbarSlots).Concat(inventory.secondaryHotbarSlots)
			.Select(s => s.ItemStack).Where(s => s && s.Item.id == id).Sum(s => s.Quantity);
	}

	// Plays the input lines, split at ';'.
	static void Run(string lines)
	{
		// An input line cannot hold a ';'.
		foreach (string line in lines.Split(';'))
			Runner.Execute(line);
	}
}
