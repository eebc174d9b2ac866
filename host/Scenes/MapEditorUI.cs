// The MapEditor scene's UI: tools and their options, the pick lists in their panels, last used items, selected item,
// time of day, cursor info, messages, the save window and the confirmation dialog, and the buttons whose comments in
// the scripts name the methods they call.
using MapEditor;
using UnityEngine;
using UnityEngine.UI;

public static partial class MapEditorScene
{
	/// <summary>
	/// Everything is built under one canvas and handed to the manager as it is made: the toggle
	/// buttons, mapTools, saveWindow, confirmation and screenMask all end up as manager fields.
	/// </summary>
	static void EditorUI(MapEditorManager manager)
	{
		// This transform is passed to every helper below, so each panel, list and window hangs
		// directly or indirectly under it.
		Transform canvas = global::Build.Canvas("Canvas", null).transform;

		// The returned MessageManager is not stored here; its limits and timings are set in
		// Common.Messages.
		Common.Messages(canvas);

		Tooltip tooltip = global::Build.Add<Tooltip>("Tooltip", canvas);
		tooltip.panel = global::Build.Image("Tooltip Panel", tooltip.transform).gameObject;
		// The text is parented to the panel image, not to the Tooltip object, so it sits inside
		// the panel.
		tooltip.text = global::Build.Text("Tooltip Text", tooltip.panel.transform, "");

		// Top bar
		Transform bar = global::Build.Object("Top Bar", canvas).transform;
		// New, Load, Save and Quit call manager methods directly, and their Button objects are not
		// kept.
		global::Build.Button("New", bar, manager.New);
		global::Build.Button("Load", bar, manager.Load);
		global::Build.Button("Save", bar, manager.Save);
		global::Build.Button("Quit", bar, manager.Quit);
		// Unlike the four buttons above, the three toggles are stored on the manager, so the
		// manager can reach them after this wiring.
		manager.toogleLight = global::Build.Button("Light", bar, manager.ToogleLight);
		manager.toogleGrid = global::Build.Button("Grid", bar, manager.ToogleGrid);
		manager.toogleRoot = global::Build.Button("Root", bar, manager.ToogleRoot);
		global::Build.Button("Focus", bar, manager.FocusRoot);

		// The returned MapTools holds all three tools and is kept by the manager as mapTools.
		manager.mapTools = Tools(canvas);

		// Blocks and Decorations go in the left Section and the four other lists in the right one;
		// each PickPanel call makes its own PickList of the given type.
		Transform left = Column("Left Section", canvas);
		PickPanel("Blocks", left, PickList.PickType.Block);
		PickPanel("Decorations", left, PickList.PickType.Decoration);
		Transform right = Column("Right Section", canvas);
		PickPanel("Coverages", right, PickList.PickType.Coverage);
		PickPanel("Ores", right, PickList.PickType.Ore);
		PickPanel("Liquids", right, PickList.PickType.Liquid);
		PickPanel("Entities", right, PickList.PickType.Entity);

		LastUsedItems lastUsed = global::Build.Add<LastUsedItems>("Last Used", canvas);
		// Made with named set to false, so last-used picks get no MapEditorPickName and are never
		// renamed after their item, unlike the picks in the lists.
		lastUsed.itemPickPrefab = ItemPickPrefab("LastUsedPick", false);

		// The map's spawn point: a pick of the spawner block, which the block list leaves out (id 2901)
		ItemPick spawner = global::Build.Object("Spawner Pick", canvas, typeof(ItemPick), typeof(TooltipCaller)).GetComponent<ItemPick>();
		// The tooltip and icon are wired as in ItemPickPrefab, but the button is a separate child
		// instead of a component on the pick itself.
		spawner.tooltip = spawner.GetComponent<TooltipCaller>();
		spawner.icon = global::Build.Image("Spawner Icon", spawner.transform);
		// The SetItem delegate is given to Build.Button before PickItem is added, so the pick
		// holds the spawner block by the time PickItem runs.
		Button spawnerButton = global::Build.Button("Spawner", spawner.transform, delegate { spawner.SetItem((int)BlockID.Spawner); });
		spawnerButton.onClick.AddListener(spawner.PickItem);

		SelectedItemView selected = global::Build.Add<SelectedItemView>("Selected Item", canvas);
		selected.icon = global::Build.Image("Selected Icon", selected.transform);
		selected.text = global::Build.Text("Selected Name", selected.transform, "");

		Hour hour = global::Build.Add<Hour>("Hour", canvas);
		hour.text = global::Build.Text("Hour Text", hour.transform, "");
		Minute minute = global::Build.Add<Minute>("Minute", canvas);
		minute.text = global::Build.Text("Minute Text", minute.transform, "");
		// Minute keeps a reference to the Hour built just above, so Hour has to exist first.
		minute.hour = hour;

		Info info = global::Build.Add<Info>("Info", canvas);
		info.text = global::Build.Text("Info Text", info.transform, "");

		// Both windows are made inactive inside their helpers; the manager keeps them so it can
		// open them later.
		manager.saveWindow = SaveWindowUI(canvas);
		manager.confirmation = ConfirmationUI(canvas);

		// Blocks the editor while a window asks something
		manager.screenMask = (RectTransform)global::Build.Image("Screen Mask", canvas).transform;
		// The mask starts inactive, like the windows it goes with.
		manager.screenMask.gameObject.SetActive(false);
	}

	// Item tool (Q), eraser (W) and a third tool (E) that only looks around; each with its options panel
	static MapTools Tools(Transform canvas)
	{
		MapTools mapTools = global::Build.Add<MapTools>("Map Tools", canvas);
		// Tints for a tool button when it is chosen and when it is not, with a lighter highlight
		// for each state; all four are opaque.
		mapTools.selected = new Color(0.4f, 0.7f, 1f);
		mapTools.unselected = Color.white;
		mapTools.selectedHighlight = new Color(0.5f, 0.8f, 1f);
		mapTools.unselectedHightlight = new Color(0.9f, 0.9f, 0.9f);

		ItemTool item = global::Build.Add<ItemTool>("Item Tool", mapTools.transform);
		// Each tool is a child of Map Tools and its button is a child of the tool, while its
		// options panel hangs directly on the canvas.
		item.button = global::Build.Button("ItemTool", item.transform, item.Select);
		item.toolOptions = (RectTransform)global::Build.Object("Item Tool Options", canvas).transform;
		item.grid = Grid("Item", item.toolOptions);
		// FillOverlap is a plain object rather than a component, so it is made with new; it starts
		// in Fill mode, and its two buttons switch the mode through the item tool.
		item.fillOverlap = new FillOverlap();
		item.fillOverlap.type = FillOverlap.Type.Fill;
		item.fillOverlap.fillButton = global::Build.Button("Fill", item.toolOptions, item.SelectFill);
		item.fillOverlap.overlapButton = global::Build.Button("Overlap", item.toolOptions, item.SelectOverlap);
		item.bothLayersButton = global::Build.Button("BothLayers", item.toolOptions, item.ToogleBothLayers);

		EraserTool eraser = global::Build.Add<EraserTool>("Eraser Tool", mapTools.transform);
		eraser.button = global::Build.Button("EraserTool", eraser.transform, eraser.Select);
		eraser.toolOptions = (RectTransform)global::Build.Object("Eraser Tool Options", canvas).transform;
		eraser.grid = Grid("Eraser", eraser.toolOptions);
		LayerSelection layers = new LayerSelection();
		// All seven layer flags start true, so every layer is selected for the eraser until one of
		// the buttons below toggles it.
		layers.front = layers.back = layers.item = layers.coverage = layers.ore = layers.liquid = layers.entity = true;
		layers.frontButton = global::Build.Button("EraseFront", eraser.toolOptions, eraser.ToogleFront);
		layers.backButton = global::Build.Button("EraseBack", eraser.toolOptions, eraser.ToogleBack);
		layers.itemButton = global::Build.Button("EraseItem", eraser.toolOptions, eraser.ToogleItem);
		layers.coverageButton = global::Build.Button("EraseCoverage", eraser.toolOptions, eraser.ToogleCoverage);
		layers.oreButton = global::Build.Button("EraseOre", eraser.toolOptions, eraser.ToogleOre);
		layers.liquidButton = global::Build.Button("EraseLiquid", eraser.toolOptions, eraser.ToogleLiquid);
		layers.entityButton = global::Build.Button("EraseEntity", eraser.toolOptions, eraser.ToogleEntity);
		eraser.layers = layers;

		// The look tool is a bare MapTool with a button only: it has no grid and no options panel.
		MapTool look = global::Build.Add<MapTool>("Look Tool", mapTools.transform);
		look.button = global::Build.Button("LookTool", look.transform, look.Select);

		// The order of this list is the order of the tools inside MapTools.
		mapTools.tools = new System.Collections.Generic.List<MapTool> { item, eraser, look };
		return mapTools;
	}

	// Brush size: width and height popups (ItemWidth, ItemWidthUp, ItemWidthDown, ItemWidth1..20...)
	static ToolGrid Grid(string tool, Transform parent)
	{
		ToolGrid grid = global::Build.Add<ToolGrid>(tool + " Grid", parent);
		// Names are built from the tool name; for example Grid("Item", …) makes "Item Grid" with
		// the popups "ItemWidth Popup" and "ItemHeight Popup".
		grid.width = Popup(tool + "Width", grid.transform);
		grid.height = Popup(tool + "Height", grid.transform);
		return grid;
	}

	static IntPopup Popup(string name, Transform parent)
	{
		IntPopup popup = global::Build.Add<IntPopup>(name + " Popup", parent);
		Button field = global::Build.Button(name, popup.transform, popup.Toogle);
		// The label is read as child 0 of the field button, so Build.Button must put its Text
		// there, or fieldText stays null.
		popup.fieldText = field.transform.GetChild(0).GetComponent<Text>();
		popup.fieldText.text = "1";
		global::Build.Button(name + "Up", popup.transform, popup.IncreaseValue);
		global::Build.Button(name + "Down", popup.transform, popup.DecreaseValue);
		popup.options = (RectTransform)global::Build.Object(name + " Options", popup.transform).transform;
		// One option button is made for each value from popup.min to popup.max inclusive, read
		// from the new IntPopup's defaults; with min 1 and max 3 this gives Name1, Name2 and
		// Name3. If max is below min, no options are made.
		for (int i = popup.min; i <= popup.max; i++)
		{
			// value is declared inside the loop so each delegate captures its own copy; capturing
			// i instead would make every button set max + 1, the value i has after the loop ends.
			string value = i.ToString();
			global::Build.Button(name + value, popup.options, delegate { popup.SetText(value); });
		}
		// The option list stays hidden until the field button calls Toogle.
		popup.options.gameObject.SetActive(false);
		return popup;
	}

	static Transform Column(string name, Transform canvas)
	{
		// Only the Section's transform is returned; PickPanel uses it as the parent for its
		// panels.
		return global::Build.Add<Section>(name, canvas).transform;
	}

	// A foldable, resizable panel holding a pick list
	static void PickPanel(string name, Transform section, PickList.PickType type)
	{
		// LayoutElement is added to the same object as Panel.
		Panel panel = global::Build.Object(name + " Panel", section, typeof(LayoutElement), typeof(Panel)).GetComponent<Panel>();
		panel.foldArrow = global::Build.Image(name + " Fold Arrow", panel.transform);
		global::Build.Button(name + "Fold", panel.transform, panel.ToogleExpanded);
		// ResizePanel gets a reference back to the panel it sits under.
		global::Build.Add<ResizePanel>(name + " Resize", panel.transform).panel = panel;

		PickList list = global::Build.Add<PickList>(name, panel.transform);
		list.type = type;
		// List picks are named, so each one gets a MapEditorPickName and renames itself after its
		// item in Start. Every panel makes its own three prefabs, including liquid and entity
		// prefabs for block or ore lists.
		list.itemPickPrefab = ItemPickPrefab(name + "Pick", true);
		list.liquidPickPrefab = LiquidPickPrefab();
		list.entityPickPrefab = EntityPickPrefab();
		panel.pickList = (RectTransform)list.transform;
		// The list's RectTransform is handed to the panel as pickList and starts 240 wide and 200
		// high.
		panel.pickList.sizeDelta = new Vector2(240f, 200f);
	}

	// A pick: its icon and tooltip, clicked to choose the brush
	static GameObject ItemPickPrefab(string name, bool named)
	{
		// The setup delegate looks up components by type, so each GetComponent inside it depends
		// on that type being in the list passed to Build.Prefab.
		return global::Build.Prefab(name, delegate (GameObject go)
		{
			ItemPick pick = go.GetComponent<ItemPick>();
			pick.tooltip = go.GetComponent<TooltipCaller>();
			pick.icon = go.GetComponent<Image>();
			go.GetComponent<Button>().onClick.AddListener(pick.PickItem);
			if (named)
				go.AddComponent<MapEditorPickName>();
		}, typeof(RectTransform), typeof(Image), typeof(Button), typeof(TooltipCaller), typeof(ItemPick));
	}

	static GameObject LiquidPickPrefab()
	{
		return global::Build.Prefab("LiquidPick", delegate (GameObject go)
		{
			LiquidPick pick = go.GetComponent<LiquidPick>();
			pick.tooltip = go.GetComponent<TooltipCaller>();
			pick.icon = go.GetComponent<Image>();
			go.GetComponent<Button>().onClick.AddListener(pick.PickLiquid);
			// Liquid picks are always named, because there is no named flag for them.
			go.AddComponent<MapEditorPickName>();
		}, typeof(RectTransform), typeof(Image), typeof(Button), typeof(TooltipCaller), typeof(LiquidPick));
	}

	static GameObject EntityPickPrefab()
	{
		return global::Build.Prefab("EntityPick", delegate (GameObject go)
		{
			EntityPick pick = go.GetComponent<EntityPick>();
			pick.tooltip = go.GetComponent<TooltipCaller>();
			pick.icon = go.GetComponent<Image>();
			go.GetComponent<Button>().onClick.AddListener(pick.PickEntity);
			// Entity picks are likewise always renamed after their entity.
			go.AddComponent<MapEditorPickName>();
		}, typeof(RectTransform), typeof(Image), typeof(Button), typeof(TooltipCaller), typeof(EntityPick));
	}

	// Chooses the file to save to or to open: name field (FileName), folder list, SaveConfirm / SaveCancel
	static SaveWindow SaveWindowUI(Transform canvas)
	{
		SaveWindow window = global::Build.Add<SaveWindow>("Save Window", canvas);
		window.title = global::Build.Text("Save Window Title", window.transform, "");
		window.fileName = global::Build.InputField("FileName", window.transform);
		window.list = (RectTransform)global::Build.Object("File List", window.transform).transform;
		// Each file entry makes its icon and text as children, gets blank folder and file sprites,
		// and calls GoToPath when clicked.
		window.fileItemPrefab = global::Build.Prefab("FileItem", delegate (GameObject go)
		{
			FileItem item = go.GetComponent<FileItem>();
			item.icon = global::Build.Image("Icon", go.transform);
			item.text = global::Build.Text("Text", go.transform, "");
			item.folderIcon = new Sprite();
			item.fileIcon = new Sprite();
			go.GetComponent<Button>().onClick.AddListener(item.GoToPath);
		}, typeof(RectTransform), typeof(Button), typeof(FileItem));
		// The SaveConfirm label, taken from child 0 of the button, is kept as confirmText.
		window.confirmText = global::Build.Button("SaveConfirm", window.transform, window.Confirm).transform.GetChild(0).GetComponent<Text>();
		global::Build.Button("SaveCancel", window.transform, window.Cancel);
		window.gameObject.SetActive(false);
		return window;
	}

	// Yes/No, Ok and text questions: ConfirmationYes / ConfirmationNo, field ConfirmationInput
	static Confirmation ConfirmationUI(Transform canvas)
	{
		Confirmation confirmation = global::Build.Add<Confirmation>("Confirmation", canvas);
		confirmation.title = global::Build.Text("Confirmation Title", confirmation.transform, "");
		confirmation.description = global::Build.Text("Confirmation Description", confirmation.transform, "");
		confirmation.inputField = global::Build.InputField("ConfirmationInput", confirmation.transform);
		// Both answer buttons are given no action here; the Confirmation keeps them as confirm and
		// cancel, along with their child-0 labels.
		confirmation.confirm = global::Build.Button("ConfirmationYes", confirmation.transform, null);
		confirmation.confirmText = confirmation.confirm.transform.GetChild(0).GetComponent<Text>();
		confirmation.cancel = global::Build.Button("ConfirmationNo", confirmation.transform, null);
		confirmation.cancelText = confirmation.cancel.transform.GetChild(0).GetComponent<Text>();
		confirmation.gameObject.SetActive(false);
		return confirmation;
	}
}
