/*
 * Runs a tile-map editor scene. Each frame it refreshes the planet and background, reads keyboard
 * and mouse input, and sends painting, rectangle selection, tool changes and display toggles to
 * MapTools, which does the actual placing. The current block, liquid or entity choice is kept
 * here, and every change goes through UpdatePlaceItem so MapTools and the place mark stay in step.
 * A Left Control drag records its origin on mouse press, rebuilds the selection dictionary
 * whenever the cursor enters a new cell, and places the result on release. Save, New and Quit
 * check map.Saved and ask through the Confirmation popup before unsaved work is dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

namespace MapEditor
{
    public class MapEditorManager: MonoBehaviour
    { 
        /// <summary>
        /// Records which mouse button began a Control-drag, so only the release of that same button
        /// finishes the selection.
        /// </summary>
        private enum SelectingButton
        {
            None,
            Left,
            Right,
        }

        public enum TypeSelected
        {
            None,
            Block,
            Coverage,
            Ore,
            Decoration,
            Liquid,
            Entity,
        }

        [HideInInspector]
        public LastUsedItems lastUsedItems;
        [HideInInspector]
        public SelectedItemView selectedItemView;
        public Planet planet;
        public Background background;
        public BiomeID referenceBiome;
        public bool calculateLighting;
        public PlaceMark placemark;
        public MapTools mapTools;
        public Transform mapOriginMark;
        public EditorCamera cam;
        public RectTransform screenMask;
        public Confirmation confirmation;
        public SaveWindow saveWindow;
        public Button toogleLight;
        public Button toogleGrid;
        public Button toogleRoot;
        public List<CharacterBounds> entities;
        /// <summary>
        /// None means no rectangle selection is running; the Selecting property reports exactly
        /// this.
        /// </summary>
        private SelectingButton selecting = SelectingButton.None;
        /// <summary>
        /// Left Control state from the previous frame, compared with the current state to detect
        /// the frames where the key goes down or up.
        /// </summary>
        private bool lastFrameControl;
        /// <summary>
        /// Set only by ForceQuit, so OnApplicationQuit lets the quit go through despite unsaved
        /// changes.
        /// </summary>
        private bool forceQuitting = false;
        /// <summary>
        /// Minutes of the day; Start sets 960, which is 16:00.
        /// </summary>
        [Range(0, 1440)]
        [SerializeField]
        private float time;

        [HideInInspector]
        public Map map = new Map();
        public bool Selecting { get { return selecting != SelectingButton.None; } }
        public Vector2i SelectionOrigin { get; private set; }
        public Vector2i LastPoint { get; private set; }
        public Dictionary<int, MapBlockData> toPlace = new Dictionary<int, MapBlockData>();
        /// <summary>
        /// Filled by UpdateSelection with one entry per cell of the dragged rectangle, keyed by
        /// Utils.ConvertToKeySigned(x, y), and cleared whenever a selection starts, ends or is
        /// rebuilt.
        /// </summary>
        public Dictionary<int, MapBlockData> selection = new Dictionary<int, MapBlockData>();
        /// <summary>
        /// The setter wraps at one day, e.g. 1500 becomes 60.
        /// </summary>
        public float Time { get { return time; } set { time = value % 1440; } }
        /// <summary>
        /// Fractional hours, e.g. time 990 gives 16.5.
        /// </summary>
        public float HourDecimal { get { return time/60; } }
        /// <summary>
        /// The setters rebuild time from the other part, so the minute survives a change of hour:
        /// at 990 (16:30), Hour = 8 gives 510, and Minute = 45 gives 1005 instead. They assign the
        /// field directly and skip the wrap done by Time.
        /// </summary>
        public int Hour { get { return Mathf.FloorToInt(time/60); } set { time = (value * 60) + Minute; } }
        public int Minute { get { return Mathf.FloorToInt(time % 60); } set { time = (Hour * 60) + value; } }

        [HideInInspector]
        public TypeSelected selectedType = TypeSelected.None;
        /// <summary>
        /// Only the field that matches selectedType is meaningful; the other two keep whatever was
        /// selected earlier.
        /// </summary>
        private Item selectedItem;
        private LiquidData selectedLiquid;
        private EntityManager.EntityData selectedEntity;
        public TypeSelected SelectedType { get { return selectedType; } }
        public Item SelectedItem { get { return selectedItem; } }
        public LiquidData SelectedLiquid { get { return selectedLiquid; } }
        public EntityManager.EntityData SelectedEntity { get { return selectedEntity; } }
        public bool AllowZoom { get; set; }
        /// <summary>
        /// The type comes from the item's runtime class. An item that is none of the four classes
        /// keeps the previous selectedType. Pass updateLastUsed = false to select without adding to
        /// the recently used list.
        /// </summary>
        public void SetSelectedItem(Item item, bool updateLastUsed = true)
        {
            if(item is Block)
            {
                selectedType = TypeSelected.Block;
            }
            else if(item is Coverage)
            {
                selectedType = TypeSelected.Coverage;
            }
            else if(item is Ore)
            {
                selectedType = TypeSelected.Ore;
            }
            else if(item is Misc)
            {
                selectedType = TypeSelected.Decoration;
            }
            selectedItem = item;
            // These Unity object references test false when unassigned, so the editor works
            // without the recent list or the item view.
            if(updateLastUsed && lastUsedItems)
            {
                lastUsedItems.AddLastUsed(item);
            }
            if(selectedItemView)
            {
                selectedItemView.UpdateSelectedItem();
            }
            // Runs last so MapTools and the place mark see the new selection.
            UpdatePlaceItem();
        }

        public void SetSelectedLiquid(LiquidData liquid)
        {
            selectedType = TypeSelected.Liquid;
            selectedLiquid = liquid;
            if(selectedItemView)
            {
                selectedItemView.UpdateSelectedItem();
            }
            UpdatePlaceItem();
        }

        public void SetSelectedEntity(EntityManager.EntityData entity)
        {
            selectedType = TypeSelected.Entity;
            selectedEntity = entity;
            if(selectedItemView)
            {
                selectedItemView.UpdateSelectedItem();
            }
            UpdatePlaceItem();
        }

        private void Start()
        {
            // Sets a far-off cell so the first comparison in Update differs from any real cursor
            // cell, which forces the first UpdateSelection.
            LastPoint = new Vector2i(10000, 10000);
            if(planet)
            {
                planet.Init();
            }
            if(background)
            {
                background.Init();
            }
            time = 960;
            // Map cells become world positions by halving, e.g. origin (10, 4) lands at (5, 2).
            mapOriginMark.position = new Vector3(map.origin.x*0.5f, map.origin.y*0.5f);
            // Centres the camera on the origin plus its offset and keeps its depth.
            cam.transform.position = new Vector3(mapOriginMark.position.x + cam.offset.x, mapOriginMark.position.y + cam.offset.y, cam.transform.position.z);
            if(toogleLight)
            {
                mapTools.SetButtonColor(toogleLight, calculateLighting);
            }
            if(toogleGrid)
            {
                mapTools.SetButtonColor(toogleGrid, Planet.Instance.GridVisible);
            }
            if(toogleRoot)
            {
                mapTools.SetButtonColor(toogleRoot, mapOriginMark.gameObject.activeInHierarchy);
            }
        }

        private void Update()
        {
            // Reset every frame; holding T or Y clears it so the mouse wheel resizes the tool
            // instead.
            AllowZoom = true;
            // Clears the focus of a clicked UI element each frame, but leaves a focused InputField
            // alone so typing into it continues.
            RemoveUISelection();
            if(background)
            {
                background.Refresh();
            }
            if(planet)
            {
                planet.Refresh();
            }
            // While the screen mask or the confirmation dialog is shown, all editing input is
            // ignored, but the planet and background still refresh.
            if(screenMask.gameObject.activeInHierarchy || confirmation.gameObject.activeInHierarchy)
            {
                return;
            }
            // Releasing Control cancels any drag in progress and restores the LastPoint sentinel.
            // Pressing it clears a leftover selection.
            if(!Input.GetKey(KeyCode.LeftControl) && lastFrameControl)
            {
                lastFrameControl = false;
                selecting = SelectingButton.None;
                LastPoint = new Vector2i(10000, 10000);
                UpdatePlaceMark();
            }
            else if(Input.GetKey(KeyCode.LeftControl) && !lastFrameControl)
            {
                lastFrameControl = true;
                selection.Clear();
                UpdatePlaceMark();
            }
            // A drag starts only on the frame a button goes down with Control held and no drag
            // running. The origin is the cursor's map cell.
            if(selecting == SelectingButton.None && Input.GetKey(KeyCode.LeftControl))
            {
                if(Input.GetMouseButtonDown(0))
                {
                    selecting = SelectingButton.Left;
                    SelectionOrigin = map.GetMapCoordinates();
                }
                else if(Input.GetMouseButtonDown(1))
                {
                    selecting = SelectingButton.Right;
                    SelectionOrigin = map.GetMapCoordinates();
                }
            }
            // Painting and shortcuts run only outside a drag. Both buttons can paint in the same
            // frame, left on the front layer and right on the back.
            if(selecting == SelectingButton.None)
            {
                if(Input.GetMouseButton(0))
                {
                    PlaceItem(false);
                }
                if(Input.GetMouseButton(1))
                {
                    // With tool 0 and a Misc item, right click flips the placement side, only on
                    // the press frame and only if the item allows it. It never paints the back
                    // layer then.
                    if(mapTools.selectedTool == 0 && SelectedItem is Misc)
                    {
                        if (Input.GetMouseButtonDown(1) && (SelectedItem as Misc).allowChangeSide)
                        {
                            placemark.ToogleSide();
                        }
                    }
                    else
                    {
                        PlaceItem(true);
                    }
                }
                // X picks the item under the cursor. The front block wins, and the back block is
                // used when the front is 0. Nothing changes if both are 0 or the cell has no
                // entry.
                MapBlockData block;
                if(Input.GetKeyDown(KeyCode.X) && map.map.TryGetValue(map.PlanetCoordToMapKey(Planet.Instance.GetPlanetCoordinates()), out block))
                {
                    if(block.block > 0)
                    {
                        SetSelectedItem(ItemDatabase.Instance.items[block.block]);
                    }
                    else if(block.backBlock > 0)
                    {
                        SetSelectedItem(ItemDatabase.Instance.items[block.backBlock]);
                    }
                }
                if(Input.GetKeyDown(KeyCode.Q))
                {
                    mapTools.SelectTool(0);
                }
                if(Input.GetKeyDown(KeyCode.W))
                {
                    mapTools.SelectTool(1);
                }
                if(Input.GetKeyDown(KeyCode.E))
                {
                    mapTools.SelectTool(2);
                }
                if(Input.GetKeyDown(KeyCode.L))
                {
                    ToogleLight();
                }
                if(Input.GetKeyDown(KeyCode.G))
                {
                    ToogleGrid();
                }
                if(Input.GetKeyDown(KeyCode.H))
                {
                    ToogleRoot();
                }
                if(Input.GetKeyDown(KeyCode.F))
                {
                    FocusRoot();
                }
                if(Input.GetKeyDown(KeyCode.A))
                {
                    mapTools.SelectFill();
                }
                // S alone toggles overlap, while Control+S saves further down, so the Control
                // check keeps the two apart.
                if(Input.GetKeyDown(KeyCode.S) && !Input.GetKey(KeyCode.LeftControl))
                {
                    mapTools.SelectOverlap();
                }
                if(Input.GetKeyDown(KeyCode.B))
                {
                    mapTools.ToogleBothLayers();
                }
                if(Input.GetKeyDown(KeyCode.Alpha1))
                {
                    mapTools.ToogleFront();
                }
                if(Input.GetKeyDown(KeyCode.Alpha2))
                {
                    mapTools.ToogleBack();
                }
                if(Input.GetKeyDown(KeyCode.Alpha3))
                {
                    mapTools.ToogleItem();
                }
                if(Input.GetKeyDown(KeyCode.Alpha4))
                {
                    mapTools.ToogleCoverage();
                }
                if(Input.GetKeyDown(KeyCode.Alpha5))
                {
                    mapTools.ToogleOre();
                }
                if(Input.GetKeyDown(KeyCode.Alpha6))
                {
                    mapTools.ToogleLiquid();
                }
                if(Input.GetKeyDown(KeyCode.Alpha7))
                {
                    mapTools.ToogleEntity();
                }
                // T and Y with the mouse wheel step the tool's X or Y size, read through cInput's
                // wheel key names.
                if(Input.GetKey(KeyCode.T))
                {
                    AllowZoom = false;
                    if(cInput.GetKey("WheelUp"))
                    {
                        mapTools.IncreaseX();
                    }
                    else if(cInput.GetKey("WheelDown"))
                    {
                        mapTools.DecreaseX();
                    }
                }
                if(Input.GetKey(KeyCode.Y))
                {
                    AllowZoom = false;
                    if(cInput.GetKey("WheelUp"))
                    {
                        mapTools.IncreaseY();
                    }
                    else if(cInput.GetKey("WheelDown"))
                    {
                        mapTools.DecreaseY();
                    }
                }
                if(Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.S))
                {
                    Save();
                }
            }
            else if(LastPoint != map.GetMapCoordinates())
            {
                LastPoint = map.GetMapCoordinates();
                UpdateSelection();
            }
            // Releasing the button that started the drag places the selection: left places on the
            // front layer, right on the back.
            if(selecting == SelectingButton.Left && Input.GetMouseButtonUp(0))
            {
                PlaceSelection(false);
            }
            else if(selecting == SelectingButton.Right && Input.GetMouseButtonUp(1))
            {
                PlaceSelection(true);
            }
            // The place mark shows only when the tool wants it and the pointer is not over UI. The
            // liquid flag tells it to draw a liquid mark.
            if (mapTools.ShouldShowPlaceMark &&!EventSystem.current.IsPointerOverGameObject())
            {
                placemark.SetPlace(mapTools.IsPlaceMarkAllowed, SelectedType == TypeSelected.Liquid);
            }
            else
            {
                placemark.Hide();
            }
        }

        public void PlaceSelection(bool isBack)
        {
            // released over a panel: the selection is dropped without placing it
            if(!EventSystem.current.IsPointerOverGameObject())
            {
                mapTools.PlaceSelection(isBack);
            }
            // Drag state resets whether or not anything was placed.
            LastPoint = new Vector2i(10000, 10000);
            selecting = SelectingButton.None;
            selection.Clear();
            UpdatePlaceMark();
        }

        /// <summary>
        /// Clicks over a UI element never paint the map.
        /// </summary>
        public void PlaceItem(bool isBack)
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }
            mapTools.PlaceItem(isBack);
        }

        public void UpdatePlaceItem()
        {
            mapTools.UpdatePlaceItem();
            UpdatePlaceMark();
        }

        /// <summary>
        /// Fills every cell of the clamped rectangle with the same MapBlockData value. For example,
        /// origin (0,0) and cursor (2,-1) give x 0..2 and y -1..0, six entries. The dictionary is
        /// cleared first, so it never keeps cells from a larger earlier rectangle.
        /// </summary>
        public void UpdateSelection()
        {
            MapBlockData air = new MapBlockData(2900, 0);
            selection.Clear();
            Vector2i fromPosition;
            Vector2i toPosition;
            SelectionFromTo(out fromPosition, out toPosition);
            for(int x = fromPosition.x; x <= toPosition.x; x++)
            {
                for(int y = fromPosition.y; y <= toPosition.y; y++)
                {
                    selection.Add(Utils.ConvertToKeySigned(x, y), air);
                }
            }
            UpdatePlaceMark();
        }

        /// <summary>
        /// Orders the corners on each axis so from is never greater than to. Loops that count
        /// upward from from to to then work for drags in any direction.
        /// </summary>
        public void SelectionFromTo(out Vector2i from, out Vector2i to)
        {
            Vector2i mapPosition = GetMapCurrentPosition();
            from.x = (mapPosition.x < SelectionOrigin.x) ? mapPosition.x : SelectionOrigin.x;
            to.x = (mapPosition.x < SelectionOrigin.x) ? SelectionOrigin.x : mapPosition.x;
            from.y = (mapPosition.y < SelectionOrigin.y) ? mapPosition.y : SelectionOrigin.y;
            to.y = (mapPosition.y < SelectionOrigin.y) ? SelectionOrigin.y : mapPosition.y;
        }

        /// <summary>
        /// Clamps the cursor to 155 columns and 100 rows from the origin, so a selection is at most
        /// 311 by 201 cells. With origin x 0 and cursor x 400, it uses 155.
        /// </summary>
        public Vector2i GetMapCurrentPosition()
        {
            Vector2i mapPosition = map.GetMapCoordinates();
            mapPosition.x = Mathf.Clamp(mapPosition.x, SelectionOrigin.x - 155, SelectionOrigin.x + 155);
            mapPosition.y = Mathf.Clamp(mapPosition.y, SelectionOrigin.y - 100, SelectionOrigin.y + 100);
            return mapPosition;
        }

        private void UpdatePlaceMark()
        {
            mapTools.UpdatePlaceMark();
        }

        /// <summary>
        /// Each toggle flips its state, then recolours its button to show the new state when the
        /// button is assigned.
        /// </summary>
        public void ToogleGrid()
        {
            Planet.Instance.ToogleGrid();
            if(toogleGrid)
            {
                mapTools.SetButtonColor(toogleGrid, Planet.Instance.GridVisible);
            }
        }

        public void ToogleRoot()
        {
            mapOriginMark.gameObject.SetActive(!mapOriginMark.gameObject.activeInHierarchy);
            if(toogleRoot)
            {
                mapTools.SetButtonColor(toogleRoot, mapOriginMark.gameObject.activeInHierarchy);
            }
        }

        public void ToogleLight()
        {
            calculateLighting = !calculateLighting;
            if(toogleLight)
            {
                mapTools.SetButtonColor(toogleLight, calculateLighting);
            }
        }

        /// <summary>
        /// Sends the camera to the origin's world position, halved as in Start.
        /// </summary>
        public void FocusRoot()
        {
            cam.GoTo(map.origin * 0.5f);
        }

        /// <summary>
        /// Converts the cell to world coordinates and collects every entity whose bounds contain
        /// it. It returns an empty list when none do.
        /// </summary>
        public List<CharacterBounds> GetEntityBounds(Vector2i position)
        {
            List<CharacterBounds> list = new List<CharacterBounds>();
            foreach(CharacterBounds b in entities)
            {
                if(b.IsInsideBounds(Planet.Instance.GetWorldCoordinates(position)))
                {
                    list.Add(b);
                }
            }
            return list;
        }
        
        /// <summary>
        /// Same test as GetEntityBounds, but it stops at the first hit.
        /// </summary>
        public bool CheckCollisionEntityBounds(Vector2i position)
        {
            foreach(CharacterBounds b in entities)
            {
                if(b.IsInsideBounds(Planet.Instance.GetWorldCoordinates(position)))
                {
                    return true;
                }
            }
            return false;
        }

        public void ActivateScreenMask()
        {
            screenMask.gameObject.SetActive(true);
        }

        public void DeactivateScreenMask()
        {
            screenMask.gameObject.SetActive(false);
        }

        /// <summary>
        /// Leaves an InputField focused so the user can keep typing in it.
        /// </summary>
        public void RemoveUISelection()
        {
            if(IsInputFieldSelected())
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(null);
        }
        
        /// <summary>
        /// False when nothing is selected or the selected object has no InputField.
        /// </summary>
        public bool IsInputFieldSelected()
        {
            if(EventSystem.current.currentSelectedGameObject == null)
                return false;

            InputField isIF = EventSystem.current.currentSelectedGameObject.GetComponent<InputField> ();
            if(isIF != null)
				return true;

            return false;
        }

        /// <summary>
        /// An already saved map only shows a message. Otherwise map.Save(null) is called.
        /// </summary>
        public void Save()
        {
            if(map.Saved)
            {
                MessageManager.Instance.AddLangMessage("Map Saved");
            }
            else
            {
                map.Save(null);
            }
        }

        /// <summary>
        /// Opens the save window in Open mode, unless it is already showing.
        /// </summary>
        public void Load()
        {
            if(!saveWindow.gameObject.activeInHierarchy)
            {
                saveWindow.Popup(SaveWindow.Type.Open);
            }
        }

        /// <summary>
        /// With unsaved changes, the dialog's yes runs SaveAndNew and its no runs map.New, which
        /// drops the changes.
        /// </summary>
        public void New()
        {
            if(map.Saved)
            {
                map.New();
            }
            else
            {
                confirmation.Popup(LanguageManager.Instance.GetLanguageString("Save"), LanguageManager.Instance.GetLanguageString("Save Before New"), SaveAndNew, map.New, Confirmation.ButtonType.YesNo);
            }
        }

        private void SaveAndNew()
        {
            map.SaveAndNew(null);
        }
        
        /// <summary>
        /// Cancels a quit while the map is unsaved and shows the Quit dialog instead. ForceQuit
        /// sets forceQuitting, so its own quit is not cancelled again.
        /// </summary>
        public void OnApplicationQuit()
        {
            if(!forceQuitting && !map.Saved)
            {
                Application.CancelQuit();
                Quit();
            }
        }
        
        public void Quit()
        {
            // The screen mask makes Update skip editing input while the dialog decides.
            ActivateScreenMask();
            if(map.Saved)
            {
                Application.Quit();
            }
            else
            {
                confirmation.Popup(LanguageManager.Instance.GetLanguageString("Quit"), LanguageManager.Instance.GetLanguageString("Save Before Quit"), SaveAndQuit, ForceQuit, Confirmation.ButtonType.YesNo);
            }
        }

        public void ForceQuit()
        {
            forceQuitting = true;
            Application.Quit ();
        }

        private void SaveAndQuit()
        {
            map.SaveAndQuit(null);
        }

        /// <summary>
        /// True only after Instance has found a manager or SetInstance has assigned one.
        /// </summary>
        public static bool isActive { get { return instance != null; } }
        /// <summary>
        /// Looks up the manager on first use and caches it. If the scene has none, it logs an error
        /// and returns null.
        /// </summary>
        public static MapEditorManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType(typeof(MapEditorManager)) as MapEditorManager;
                    if (instance == null)
                    {
                        Debug.LogError("The scene doesn't have a MapEditorManager object");
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Overrides the cached instance directly, bypassing the lookup.
        /// </summary>
        public static void SetInstance(MapEditorManager gm) { instance = gm; }

        private static MapEditorManager instance;
    }
}
