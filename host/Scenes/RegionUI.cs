// The Region scene's GameManager and its child Canvas: the HUD, the hotbar, the windows the MenuManager registers by
// name, tooltips, messages, pickup logs and the NPC dialogue bubble, with the buttons wired to the methods their
// comments name.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class RegionScene
{
	static GameManager GameManager(Planet region, Background background)
	{
		GameManager manager = global::Build.Add<GameManager>("GameManager", null);
		// The manager's object is tagged with Unity's "GameController" tag.
		manager.gameObject.tag = "GameController";
		manager.humanMalePrefab = Creatures.Player(Gender.Male);
		manager.humanFemalePrefab = Creatures.Player(Gender.Female);
		manager.maleCharCamera = Creatures.MaleCamera;
		manager.femaleCharCamera = Creatures.FemaleCamera;
		manager.pickupBlock = Assets.Pickup;
		manager.maxItemStack = 99;
		manager.region = region;
		manager.background = background;
		manager.rainChance = 0.3f;
		manager.blockCrackPrefab = Assets.BlockCrack;
		manager.bloodPrefab = Blood();
		manager.attractors = new List<Attractor>();
		// These four fields are set through reflection by name, so renaming any of them on
		// GameManager makes the build throw.
		Set(manager, "wind", WindForce.Normal);
		Set(manager, "damagePopup", DamagePopup());
		Set(manager, "floatBar", FloatBar());
		Set(manager, "speechBubble", SpeechBubble());
		manager.placeMark = Common.PlaceMark(manager.transform);

		// The canvas is a child of the manager, and the UI built below hangs under its transform.
		GameObject canvasObject = global::Build.Canvas("Canvas", manager.transform);
		Canvas canvas = canvasObject.GetComponent<Canvas>();
		Transform ui = canvasObject.transform;
		((RectTransform)ui).sizeDelta = new Vector2(1280f, 720f);

		manager.commandLine = global::Build.Add<CommandLine>("CommandLine", ui);
		manager.commandLine.inputField = global::Build.InputField("Command", manager.commandLine.transform);

		ScreenFade fade = global::Build.Add<ScreenFade>("ScreenFade", ui);
		fade.image = global::Build.Image("Fade", fade.transform);
		// Opaque black.
		fade.image.color = new Color(0f, 0f, 0f, 1f);
		Set(manager, "screenFade", fade);

		manager.fpsHud = global::Build.Text("FPS", ui, "");
		manager.xCoordHud = global::Build.Text("X", ui, "");
		manager.yCoordHud = global::Build.Text("Y", ui, "");
		// Built inactive; its six queue and counter texts are filled in by ExtraInfo.
		manager.extraInfo = ExtraInfo(ui);
		Set(manager, "speechBubbleContainer", global::Build.Object("SpeechBubbles", ui).GetComponent<RectTransform>());

		MenuManager menu = global::Build.Add<MenuManager>("MenuManager", ui);
		manager.menuManager = menu;
		menu.tooltip = Tooltip(ui);
		// The parent under which a dragged item is held; its AlwaysOnMousePosition component is
		// what makes it follow the pointer.
		GameObject dragItem = global::Build.Object("DragItem", ui, typeof(AlwaysOnMousePosition));
		menu.dragItemParent = dragItem.GetComponent<RectTransform>();
		Stats(ui, menu);

		// One item prefab and one slot prefab are shared by the inventory, the cooker and all five
		// chests.
		GameObject itemPrefab = ItemPrefab();
		GameObject slotPrefab = SlotPrefab();
		HotbarSlot[] main, secondary;
		// Fills both slot arrays and returns the hotbar's animator; the arrays are then handed to
		// the inventory.
		menu.hotbarAnim = Hotbar(ui, out main, out secondary);
		Inventory(ui, slotPrefab, itemPrefab, main, secondary);
		Craft(ui);
		// The only plain window with an extra button, named "SaveAndQuit" and calling SaveAndQuit
		// on the manager.
		PlainWindow("Quit Menu", ui, manager.SaveAndQuit, "SaveAndQuit");
		Cooker(ui, itemPrefab);
		// Five chest windows, one per ChestSize, differing only in name and size.
		Chest("Tiny Chest", ChestSize.Tiny, ui, slotPrefab, itemPrefab);
		Chest("Small Chest", ChestSize.Small, ui, slotPrefab, itemPrefab);
		Chest("Medium Chest", ChestSize.Medium, ui, slotPrefab, itemPrefab);
		Chest("Large Chest", ChestSize.Large, ui, slotPrefab, itemPrefab);
		Chest("Extra Large Chest", ChestSize.ExtraLarge, ui, slotPrefab, itemPrefab);
		PlainWindow("city", ui, null, null);
		CreateCity(ui);
		// Opens itself on registering for a new character, which reads the windows above (CanChangeHotItems)
		PlainWindow("Controls", ui, null, null);

		ItemDescription(ui);
		PickupLogManager log = global::Build.Add<PickupLogManager>("PickupLog", ui);
		log.logPrefab = LogPrefab();
		Common.Messages(ui);
		Dialogue(ui, canvas);
		return manager;
	}

	static ExtraInfo ExtraInfo(Transform ui)
	{
		ExtraInfo info = global::Build.Add<ExtraInfo>("ExtraInfo", ui);
		info.loadQueue = global::Build.Text("LoadQueue", info.transform, "");
		info.saveQueue = global::Build.Text("SaveQueue", info.transform, "");
		info.zoneQueue = global::Build.Text("ZoneQueue", info.transform, "");
		info.loadCounter = global::Build.Text("LoadCounter", info.transform, "");
		info.saveCounter = global::Build.Text("SaveCounter", info.transform, "");
		info.zoneCounter = global::Build.Text("ZoneCounter", info.transform, "");
		info.gameObject.SetActive(false);
		return info;
	}

	// The player's numbers on the HUD; the pointer over attack or defense shows what it is.
	static void Stats(Transform ui, MenuManager menu)
	{
		// Six StatViewers, each named after its attribute, with a Text added on the viewer itself.
		foreach (Attribute attribute in new[] { Attribute.HP, Attribute.Stamina, Attribute.Hunger, Attribute.Thirst, Attribute.Attack, Attribute.Defense })
		{
			StatViewer viewer = global::Build.Add<StatViewer>(attribute.ToString(), ui);
			viewer.attribute = attribute;
			viewer.text = viewer.gameObject.AddComponent<Text>();
			// Only Attack and Defense get a hover; each one shows its tooltip key on enter and
			// clears it with null on exit.
			string tooltip = attribute == Attribute.Attack ? "Damage" : attribute == Attribute.Defense ? "Defense" : null;
			if (tooltip != null)
				global::Build.Hover(viewer, () => menu.SetTooltip(tooltip), () => menu.SetTooltip(null));
		}
	}

	static Tooltip Tooltip(Transform ui)
	{
		Tooltip tooltip = global::Build.Add<Tooltip>("Tooltip", ui);
		tooltip.panel = global::Build.Image("TooltipPanel", tooltip.transform).gameObject;
		tooltip.text = global::Build.Text("TooltipText", tooltip.panel.transform, "");
		return tooltip;
	}

	// Ten columns of a main and a secondary slot, a selection mark, the secondary item's small icon and arrow count.
	static Animator Hotbar(Transform ui, out HotbarSlot[] main, out HotbarSlot[] secondary)
	{
		GameObject hotbar = global::Build.Object("Hotbar", ui, typeof(Animator));
		main = new HotbarSlot[10];
		secondary = new HotbarSlot[10];
		for (int i = 0; i < 10; i++)
		{
			// Columns are numbered 1 to 10.
			int number = i + 1;
			Transform column = global::Build.Object("HotbarColumn" + number, hotbar.transform).transform;
			Image secSprite = global::Build.Image("SecondaryIcon" + number, column);
			// The secondary icon and the ammo count start hidden.
			secSprite.gameObject.SetActive(false);
			AmmoQuantity ammo = global::Build.Add<AmmoQuantity>("AmmoQuantity" + number, column);
			ammo.text = ammo.gameObject.AddComponent<Text>();
			ammo.gameObject.SetActive(false);
			Hotkey key = global::Build.Add<Text>("Hotkey" + number, column).gameObject.AddComponent<Hotkey>();
			// number % 10 turns columns 1–9 into keys "Hotbar1" to "Hotbar9" and column 10 into
			// "Hotbar0".
			key.keyName = "Hotbar" + (number % 10);

			// The main and secondary slots of a column share that column's secondary icon and ammo
			// count.
			main[i] = HotbarColumnSlot("Hotbar" + number, column, HotbarSlot.HotbarType.MainSlot, number, secSprite, ammo);
			secondary[i] = HotbarColumnSlot("SecondaryHotbar" + number, column, HotbarSlot.HotbarType.SecondarySlot, number, secSprite, ammo);
		}
		return hotbar.GetComponent<Animator>();
	}

	// The slot keeps only item stacks as children (ItemSlot.ItemStack is its last child).
	static HotbarSlot HotbarColumnSlot(string name, Transform column, HotbarSlot.HotbarType type, int number, Image secSprite, AmmoQuantity ammo)
	{
		// Hence the HotbarItem and its selection mark are built as siblings in the column rather
		// than under the slot.
		HotbarItem item = global::Build.Add<HotbarItem>(name + "Item", column);
		item.selection = global::Build.Image(name + "Selection", item.transform).gameObject;
		item.selection.SetActive(false);
		GameObject go = global::Build.Object(name, column, typeof(Image), typeof(HotbarSlot));
		go.GetComponent<Image>().sprite = Assets.Blank;
		HotbarSlot slot = go.GetComponent<HotbarSlot>();
		slot.type = type;
		slot.hotbarNumber = number;
		slot.hotbarItem = item;
		slot.secSprite = secSprite;
		slot.ammoQuantity = ammo;
		// Both hotbar rows are flagged as inventory slots.
		slot.isInventorySlot = true;
		return slot;
	}

	// A window: its content (every child) is hidden while it is closed; the header drags it; its name is its title's key.
	static T Window<T>(string name, Transform ui) where T : Window
	{
		T window = global::Build.Add<T>(name, ui);
		// The window's name is stored as its windowName.
		window.windowName = name;
		// Starts empty so that Tab can append to it.
		window.tabs = new List<Window.Tab>();
		DragWindow drag = global::Build.Add<DragWindow>(name + " Header", window.transform);
		drag.window = window;
		Common.LangText(name + " Title", drag.transform, name);
		return window;
	}

	static Window.Tab Tab(Window window, string name, Category category)
	{
		Window.Tab tab = new Window.Tab();
		tab.tabPanel = global::Build.Object(name, window.transform).transform;
		tab.category = category;
		// The index is taken before the Add, so it is the tab's position in the list; in Craft the
		// tabs get All 0, Weapons 1, Armors 2, Construction 3. Each button's lambda captures its
		// own index.
		int index = window.tabs.Count;
		window.tabs.Add(tab);
		global::Build.Button(name + "Tab", window.transform, () => window.SelectTab(index));
		return tab;
	}

	// "Quit Menu", "Controls", "city": a plain window with a close button, and the button its comment names.
	static Window PlainWindow(string name, Transform ui, UnityEngine.Events.UnityAction action, string buttonName)
	{
		Window window = Window<Window>(name, ui);
		// With no action, as for "city" and "Controls", the window gets only its close button.
		if (action != null)
			global::Build.Button(buttonName, window.transform, action);
		// Spaces are removed from the button name: "Quit Menu" gives "QuitMenuClose".
		global::Build.Button(name.Replace(" ", "") + "Close", window.transform, window.Close);
		return window;
	}

	static void Inventory(Transform ui, GameObject slotPrefab, GameObject itemPrefab, HotbarSlot[] main, HotbarSlot[] secondary)
	{
		Inventory inventory = Window<Inventory>("Inventory", ui);
		inventory.slotPrefab = slotPrefab;
		inventory.itemPrefab = itemPrefab;
		// The slot count given to the inventory's single tab.
		inventory.slotsTab = 40;
		inventory.pickupBlock = Assets.Pickup;
		inventory.charName = global::Build.Text("CharName", inventory.transform, "");
		// Each armor type gets a pair of slots, an Equip and a Visual, four types in all.
		inventory.headEquip = Armor("HeadEquip", inventory.transform, ArmorType.Head);
		inventory.headVisual = Armor("HeadVisual", inventory.transform, ArmorType.Head);
		inventory.chestEquip = Armor("ChestEquip", inventory.transform, ArmorType.Chest);
		inventory.chestVisual = Armor("ChestVisual", inventory.transform, ArmorType.Chest);
		inventory.backEquip = Armor("BackEquip", inventory.transform, ArmorType.Back);
		inventory.backVisual = Armor("BackVisual", inventory.transform, ArmorType.Back);
		inventory.pantsEquip = Armor("PantsEquip", inventory.transform, ArmorType.Pants);
		inventory.pantsVisual = Armor("PantsVisual", inventory.transform, ArmorType.Pants);
		inventory.hotbarSlots = main;
		inventory.secondaryHotbarSlots = secondary;
		Tab(inventory, "Items", Category.None);
		global::Build.Button("InventoryClose", inventory.transform, inventory.Close);
	}

	static ArmorSlot Armor(string name, Transform parent, ArmorType type)
	{
		GameObject go = global::Build.Object(name, parent, typeof(Image), typeof(ArmorSlot));
		go.GetComponent<Image>().sprite = Assets.Blank;
		ArmorSlot slot = go.GetComponent<ArmorSlot>();
		slot.type = type;
		return slot;
	}

	static void Craft(Transform ui)
	{
		CraftWindow craft = Window<CraftWindow>("Craft", ui);
		craft.headerText = global::Build.Text("CraftHeader", craft.transform, "");
		craft.noTableText = "Hand Crafting";
		craft.searchBox = global::Build.InputField("CraftSearch", craft.transform);
		// Every edit of the search text calls SetRecipes with the new value.
		craft.searchBox.onValueChanged.AddListener(craft.SetRecipes);
		Tab(craft, "All", Category.None);
		Tab(craft, "Weapons", Category.Weapon);
		Tab(craft, "Armors", Category.Armor);
		Tab(craft, "Construction", Category.Construction);
		craft.recipesList = global::Build.Add<RecipesList>("Recipes", craft.transform);
		craft.recipesList.craftWindow = craft;
		craft.scrollbar = global::Build.Add<Scrollbar>("CraftScrollbar", craft.transform);
		craft.ingredientPrefab = IngredientPrefab();
		craft.recipePrefab = RecipePrefab();
		// The items offered when there is no table, matching the "Hand Crafting" header text.
		craft.defaultItems = Assets.HandCraftItems();
		global::Build.Button("CraftClose", craft.transform, craft.Close);
	}

	static void Cooker(Transform ui, GameObject itemPrefab)
	{
		CookerWindow cooker = Window<CookerWindow>("Cooker", ui);
		// The cooker keeps the ItemStack component of the shared item prefab, not the GameObject.
		cooker.itemPrefab = itemPrefab.GetComponent<ItemStack>();
		cooker.headerText = global::Build.Text("CookerHeader", cooker.transform, "");
		cooker.button = global::Build.Button("LightFire", cooker.transform, cooker.ToogleActive);
		// The button's first child is read as its label, the same way Option reads a dialogue
		// button's text.
		cooker.buttonText = cooker.button.transform.GetChild(0).GetComponent<Text>();
		cooker.fuel = CookerSlots("Fuel", cooker.transform, typeof(FuelRestriction));
		cooker.toCook = CookerSlots("ToCook", cooker.transform, typeof(CookRestriction));
		// No restriction, so these slots are marked unplaceable.
		cooker.cooked = CookerSlots("Cooked", cooker.transform, null);
		global::Build.Button("CookerClose", cooker.transform, cooker.Close);
	}

	// As many slots as the cooker has (Cooker.fuelSize, toCookSize, cookedSize: CookerWindow copies every slot back to
	// the cooker's arrays when it closes); cooked ones take nothing in.
	static ItemSlot[] CookerSlots(string name, Transform parent, System.Type restriction)
	{
		// Two slots in each row, named by suffix: Fuel0 and Fuel1, ToCook0 and ToCook1, Cooked0
		// and Cooked1.
		ItemSlot[] slots = new ItemSlot[2];
		for (int i = 0; i < slots.Length; i++)
		{
			GameObject go = global::Build.Object(name + i, parent, typeof(Image), typeof(ItemSlot));
			go.GetComponent<Image>().sprite = Assets.Blank;
			slots[i] = go.GetComponent<ItemSlot>();
			// The restriction is added as a component on the slot's own object and cast to
			// ItemRestriction.
			if (restriction != null)
				slots[i].restriction = (ItemRestriction)go.AddComponent(restriction);
			else
				slots[i].placeable = false;
		}
		return slots;
	}

	static void Chest(string name, ChestSize size, Transform ui, GameObject slotPrefab, GameObject itemPrefab)
	{
		ChestWindow chest = Window<ChestWindow>(name, ui);
		chest.size = size;
		chest.slotsPanel = global::Build.Object(name + " Slots", chest.transform).GetComponent<RectTransform>();
		chest.slotPrefab = slotPrefab;
		chest.itemPrefab = itemPrefab;
		chest.headerText = global::Build.Text(name + " Header", chest.transform, "");
		// With the spaces removed, "Extra Large Chest" gives "ExtraLargeChestClose".
		global::Build.Button(name.Replace(" ", "") + "Close", chest.transform, chest.Close);
	}

	static void CreateCity(Transform ui)
	{
		// Registered under the lowercase name "createCity", which is also its title key.
		CreateCityWindow window = Window<CreateCityWindow>("createCity", ui);
		window.cityNameInput = global::Build.InputField("CityName", window.transform);
		window.nationNameInput = global::Build.InputField("NationName", window.transform);
		// The Create button carries a language text whose key is "Found City".
		Common.LangText("CreateLabel", global::Build.Button("Create", window.transform, window.CreateCity).transform, "Found City");
		global::Build.Button("createCityClose", window.transform, window.Close);
	}

	static void ItemDescription(Transform ui)
	{
		ItemDescription description = global::Build.Object("ItemDescription", ui, typeof(Animator), typeof(ItemDescription)).GetComponent<ItemDescription>();
		Transform t = description.transform;
		description.icon = global::Build.Image("DescriptionIcon", t);
		description.itemName = global::Build.Text("DescriptionName", t, "");
		description.itemClass = global::Build.Text("DescriptionClass", t, "");
		description.powerPanel = global::Build.Object("PowerPanel", t).GetComponent<RectTransform>();
		description.power = global::Build.Text("Power", description.powerPanel, "");
		description.powerType = global::Build.Text("PowerType", description.powerPanel, "");
		description.description = global::Build.Text("Description", t, "");
		description.itemID = global::Build.Text("ItemID", t, "");
		// These three values go only to ItemDescription, which uses them to place the panel
		// relative to the pointer and to decide when the pointer has stopped.
		description.offset = new Vector2(10f, -10f);
		description.mouseStoppedThreshold = 2f;
		description.timeToCheckStopped = 0.5f;
	}

	// The NPC dialogue: title, text, three options and close, each option a button around its text.
	static void Dialogue(Transform ui, Canvas canvas)
	{
		DialogueManager manager = global::Build.Add<DialogueManager>("DialogueManager", ui);
		DialogueBubble bubble = global::Build.Object("DialogueBubble", ui, typeof(Animator), typeof(DialogueBubble)).GetComponent<DialogueBubble>();
		bubble.canvas = canvas;
		bubble.GetComponent<Animator>().Play("SpeechBubbleHide"); // hidden until a dialogue opens
		Transform t = bubble.transform;
		// The bubble's title, text, options and city selector are private fields set through
		// reflection by name.
		Set(bubble, "title", global::Build.Text("DialogueTitle", t, ""));
		Set(bubble, "text", global::Build.Text("DialogueText", t, ""));
		Set(bubble, "option1", Option("Option1", t, bubble.Option1Click));
		Set(bubble, "option2", Option("Option2", t, bubble.Option2Click));
		Set(bubble, "option3", Option("Option3", t, bubble.Option3Click));
		Set(bubble, "optionClose", Option("OptionClose", t, bubble.OptionCloseClick));
		SelectCity select = global::Build.Add<SelectCity>("SelectCity", t);
		select.container = global::Build.Object("Cities", select.transform).transform;
		select.cityChoicePrefab = CityChoicePrefab();
		// The city selector starts inactive inside the bubble.
		select.gameObject.SetActive(false);
		Set(bubble, "selectCity", select);
		manager.dialogueBubble = bubble;
	}

	// A dialogue option: the text the bubble fills, inside the button that answers it.
	static Text Option(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
	{
		// The button's first child is taken as its Text.
		Text text = global::Build.Button(name, parent, onClick).transform.GetChild(0).GetComponent<Text>();
		// Cleared so that no option shows text until the bubble fills it.
		text.text = string.Empty;
		return text;
	}
}
