/*
 * Erases map content over a rectangle whose size comes from the tool grid. UpdatePlaceItem fills
 * the editor's shared toPlace dictionary with key offsets centred on zero. UpdatePlaceMark chooses
 * whether the preview shows those keys or the current selection. PlaceItem and PlaceSelection walk
 * one of those dictionaries and clear every layer switched on in the layer selection. Keys are
 * offsets added to the planet coordinates or the map origin, and erasing entities also drops the
 * matching objects from the editor's list and from the scene.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor
{
    public class EraserTool : MapTool
    {
        public ToolGrid grid;
        public LayerSelection layers;

        public override void Init(MapTools mapTools)
        {
            base.Init(mapTools);
            layers.Init(mapTools);
        }

        public override void PlaceItem(bool isBack)
        {
            // Keys in toPlace are offsets around zero, so each one is shifted by the current
            // planet coordinates to get the cell to clear; only the key is used, and the stored
            // block data is ignored.
            Vector2i planetPos = Planet.Instance.GetPlanetCoordinates();

            foreach (KeyValuePair<int, MapBlockData> kvp in MapEditorManager.Instance.toPlace)
            {
                // Each layer flag is checked on its own, so any mix of layers is cleared at the
                // same cell in one pass; each enabled layer gets 0, or no liquid, written at that
                // cell.
                if (layers.front)
                {
                    MapEditorManager.Instance.map.SetFrontBlock(0, planetPos + Utils.ConvertToCoordSigned(kvp.Key), true);
                }

                if (layers.back)
                {
                    MapEditorManager.Instance.map.SetBackBlock(0, planetPos + Utils.ConvertToCoordSigned(kvp.Key), true);
                }

                if (layers.item)
                {
                    MapEditorManager.Instance.map.RemoveItem(planetPos + Utils.ConvertToCoordSigned(kvp.Key));
                }

                if (layers.coverage)
                {
                    MapEditorManager.Instance.map.SetCoverage(0, planetPos + Utils.ConvertToCoordSigned(kvp.Key), true);
                }

                if (layers.ore)
                {
                    MapEditorManager.Instance.map.SetOre(0, planetPos + Utils.ConvertToCoordSigned(kvp.Key), true);
                }

                if (layers.liquid)
                {
                    MapEditorManager.Instance.map.SetLiquid(LiquidID.None, 0, planetPos + Utils.ConvertToCoordSigned(kvp.Key));
                }

                if (layers.entity)
                {
                    // Every entity whose bounds cover this cell is gathered. Each one is removed
                    // from the map by the position its serializer holds, then from the editor's
                    // entity list, and then its GameObject is destroyed, so the map data, the list
                    // and the scene stay in step.
                    List<CharacterBounds> bounds = MapEditorManager.Instance.GetEntityBounds(planetPos + Utils.ConvertToCoordSigned(kvp.Key));
                    for (int i = 0; i < bounds.Count; i++)
                    {
                        MapEditorManager.Instance.map.RemoveEntity(bounds[i].GetComponent<EntityManager.EntitySerializer>().planetPosition);
                        MapEditorManager.Instance.entities.Remove(bounds[i]);
                        GameObject.Destroy(bounds[i].gameObject);
                    }
                }
            }
        }

        public override void PlaceSelection(bool isBack)
        {
            // Selection keys are offsets from the map origin rather than from the planet
            // coordinates; otherwise the same layer clearing is applied to each selected cell.
            Vector2i origin = MapEditorManager.Instance.map.origin;

            foreach (KeyValuePair<int, MapBlockData> kvp in MapEditorManager.Instance.selection)
            {
                if (layers.front)
                {
                    MapEditorManager.Instance.map.SetFrontBlock(0, origin + Utils.ConvertToCoordSigned(kvp.Key), true);
                }

                if (layers.back)
                {
                    MapEditorManager.Instance.map.SetBackBlock(0, origin + Utils.ConvertToCoordSigned(kvp.Key), true);
                }

                if (layers.item)
                {
                    MapEditorManager.Instance.map.RemoveItem(origin + Utils.ConvertToCoordSigned(kvp.Key));
                }

                if (layers.coverage)
                {
                    MapEditorManager.Instance.map.SetCoverage(0, origin + Utils.ConvertToCoordSigned(kvp.Key), true);
                }

                if (layers.ore)
                {
                    MapEditorManager.Instance.map.SetOre(0, origin + Utils.ConvertToCoordSigned(kvp.Key), true);
                }

                if (layers.liquid)
                {
                    MapEditorManager.Instance.map.SetLiquid(LiquidID.None, 0, origin + Utils.ConvertToCoordSigned(kvp.Key));
                }

                if (layers.entity)
                {
                    List<CharacterBounds> bounds = MapEditorManager.Instance.GetEntityBounds(origin + Utils.ConvertToCoordSigned(kvp.Key));
                    for (int i = 0; i < bounds.Count; i++)
                    {
                        MapEditorManager.Instance.map.RemoveEntity(bounds[i].GetComponent<EntityManager.EntitySerializer>().planetPosition);
                        MapEditorManager.Instance.entities.Remove(bounds[i]);
                        GameObject.Destroy(bounds[i].gameObject);
                    }
                }
            }
        }

        public override void UpdatePlaceItem()
        {
            // Cleared first because Dictionary.Add throws on a key already present; the whole
            // footprint is rebuilt on every call.
            MapEditorManager.Instance.toPlace.Clear();

            int sizeX = grid.x;
            // Centres the footprint on zero: for grid.x 3, startX is -1 and the end bound becomes
            // 2, giving x = -1, 0, 1; for 4, x runs from -2 to 1, so even sizes lean to the
            // negative side.
            int startX = -(sizeX / 2);
            sizeX = startX + sizeX;

            int sizeY = grid.y;
            int startY = -(sizeY / 2);
            sizeY = startY + sizeY;

            // One shared block value is stored under every key; the erase methods read only the
            // keys.
            MapBlockData data = new MapBlockData(2900, 0, 0, 0, LiquidID.None, 0);

            for (int x = startX; x < sizeX; x++)
            {
                for (int y = startY; y < sizeY; y++)
                {
                    MapEditorManager.Instance.toPlace.Add(Utils.ConvertToKeySigned(x, y), data);
                }
            }
        }

        public override void UpdatePlaceMark()
        {
            // Prioritize selection in movement check

            if (MapEditorManager.Instance.Selecting || Input.GetKey(KeyCode.LeftAlt))
            {
                // While a selection is being made or Left Alt is held, the preview shows the
                // selection instead of the grid footprint.
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.selection);
            }
            else
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.toPlace);
            }
        }

        public override bool ShouldShowPlaceMark
        {
            get
            {
                return true; // Always show the placemark for eraser
            }
        }

        public override bool IsPlaceMarkAllowed
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The toggles and size changes below only forward to the layer selection and the tool
        /// grid, which hold the state that the erase and footprint methods read.
        /// </summary>
        public override void ToogleFront()
        {
            layers.ToogleFront();
        }

        public override void ToogleBack()
        {
            layers.ToogleBack();
        }

        public override void ToogleItem()
        {
            layers.ToogleItem();
        }

        public override void ToogleCoverage()
        {
            layers.ToogleCoverage();
        }

        public override void ToogleOre()
        {
            layers.ToogleOre();
        }

        public override void ToogleLiquid()
        {
            layers.ToogleLiquid();
        }

        public override void ToogleEntity()
        {
            layers.ToogleEntity();
        }

        public override void IncreaseX()
        {
            grid.IncreaseX();
        }

        public override void DecreaseX()
        {
            grid.DecreaseX();
        }

        public override void IncreaseY()
        {
            grid.IncreaseY();
        }

        public override void DecreaseY()
        {
            grid.DecreaseY();
        }
    }
}
