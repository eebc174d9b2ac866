/*
 * Placement tool for the map editor. For block, coverage or ore selections, UpdatePlaceItem builds
 * MapEditorManager.Instance.toPlace, a rectangle of cells sized by grid. UpdatePlaceMark previews
 * that rectangle, the selection, or a sprite or entity. PlaceItem writes the current choice at the
 * planet coordinates under the pointer, and PlaceSelection writes it over the selection relative
 * to map.origin. FillOverlap supplies the overlap flag passed to each map setter, and bothLayers
 * makes block placement write the front and back layers together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor
{
    public class ItemTool : MapTool
    {
        public ToolGrid grid;
        public FillOverlap fillOverlap;
        public bool bothLayers;
        public UnityEngine.UI.Button bothLayersButton;

        /// <summary>
        /// fillOverlap gets the same MapTools, so its buttons use the shared selected and
        /// unselected colours.
        /// </summary>
        public override void Init(MapTools mapTools)
        {
            base.Init(mapTools);
            fillOverlap.Init(mapTools);
        }

        /// <summary>
        /// isBack picks the layer for blocks, while bothLayers writes both layers regardless;
        /// coverage and ore ignore isBack. Keys in toPlace are offsets that
        /// Utils.ConvertToCoordSigned turns back into coordinates, which are added to the pointer
        /// position.
        /// </summary>
        public override void PlaceItem(bool isBack)
        {
            Vector2i planetPos = Planet.Instance.GetPlanetCoordinates();

            if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block)
            {
                foreach (KeyValuePair<int, MapBlockData> kvp in MapEditorManager.Instance.toPlace)
                {
                    if (bothLayers || isBack)
                    {
                        // The last argument is true only in Overlap mode.
                        MapEditorManager.Instance.map.SetBackBlock(kvp.Value.block, planetPos + Utils.ConvertToCoordSigned(kvp.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                    }

                    if (bothLayers || !isBack)
                    {
                        MapEditorManager.Instance.map.SetFrontBlock(kvp.Value.block, planetPos + Utils.ConvertToCoordSigned(kvp.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                    }
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage)
            {
                foreach (KeyValuePair<int, MapBlockData> kvp in MapEditorManager.Instance.toPlace)
                {
                    MapEditorManager.Instance.map.SetCoverage(kvp.Value.coverage, planetPos + Utils.ConvertToCoordSigned(kvp.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore)
            {
                foreach (KeyValuePair<int, MapBlockData> kvp in MapEditorManager.Instance.toPlace)
                {
                    MapEditorManager.Instance.map.SetOre(kvp.Value.ore, planetPos + Utils.ConvertToCoordSigned(kvp.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Decoration)
            {
                // Decorations are placed only where the placemark reports Allowed, at the pointer
                // cell and on the placemark's side.
                if (MapEditorManager.Instance.placemark.Allowed)
                {
                    MapEditorManager.Instance.map.SetItem((ushort)MapEditorManager.Instance.SelectedItem.id, planetPos, MapEditorManager.Instance.placemark.Side);
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Liquid)
            {
                // Liquid goes into the single pointer cell with an amount of 100, independent of
                // the grid size.
                MapEditorManager.Instance.map.SetLiquid(MapEditorManager.Instance.SelectedLiquid.id, 100, planetPos);
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Entity)
            {
                MapEditorManager.Instance.map.SetEntity(MapEditorManager.Instance.SelectedEntity, planetPos);
            }
        }

        /// <summary>
        /// Unlike PlaceItem, the selection supplies only positions: every cell gets
        /// SelectedItem.id, and offsets are added to map.origin rather than to the pointer
        /// position.
        /// </summary>
        public override void PlaceSelection(bool isBack)
        {
            Vector2i origin = MapEditorManager.Instance.map.origin;

            if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block)
            {
                foreach (KeyValuePair<int, MapBlockData> kvp in MapEditorManager.Instance.selection)
                {
                    if (bothLayers || isBack)
                    {
                        MapEditorManager.Instance.map.SetBackBlock((ushort)MapEditorManager.Instance.SelectedItem.id, origin + Utils.ConvertToCoordSigned(kvp.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                    }

                    if (bothLayers || !isBack)
                    {
                        MapEditorManager.Instance.map.SetFrontBlock((ushort)MapEditorManager.Instance.SelectedItem.id, origin + Utils.ConvertToCoordSigned(kvp.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                    }
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage)
            {
                foreach (KeyValuePair<int, MapBlockData> kvp in MapEditorManager.Instance.selection)
                {
                    MapEditorManager.Instance.map.SetCoverage((ushort)MapEditorManager.Instance.SelectedItem.id, origin + Utils.ConvertToCoordSigned(kvp.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore)
            {
                foreach (KeyValuePair<int, MapBlockData> kvp in MapEditorManager.Instance.selection)
                {
                    MapEditorManager.Instance.map.SetOre((ushort)MapEditorManager.Instance.SelectedItem.id, origin + Utils.ConvertToCoordSigned(kvp.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Liquid)
            {
                // highestY is the larger of SelectionOrigin.y and the y from GetMapCoordinates,
                // shifted by origin.y into the same space as each cell position.
                int mapY = MapEditorManager.Instance.map.GetMapCoordinates().y;
                int highestY = MapEditorManager.Instance.SelectionOrigin.y > mapY ? MapEditorManager.Instance.SelectionOrigin.y : mapY;
                highestY += origin.y;

                foreach (KeyValuePair<int, MapBlockData> kvp in MapEditorManager.Instance.selection)
                {
                    Vector2i position = origin + Utils.ConvertToCoordSigned(kvp.Key);
                    // The amount grows by 10 for each row below highestY: with highestY at 12, a
                    // cell at y 12 gets 90 and one at y 9 gets 120. The result is cast to ushort.
                    MapEditorManager.Instance.map.SetLiquid(MapEditorManager.Instance.SelectedLiquid.id, (ushort)(90 + ((highestY - position.y) * 10)), position);
                }
            }
        }

        /// <summary>
        /// Only block, coverage and ore selections rebuild toPlace; for other types it is left as
        /// it was.
        /// </summary>
        public override void UpdatePlaceItem()
        {
            // If not decoration, selected or entity, update the rectangle highlight

            if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block || MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage || MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore)
            {
                // Cleared first so a new size replaces the old rectangle instead of adding to it,
                // and Add does not meet keys already present.
                MapEditorManager.Instance.toPlace.Clear();

                int sizeX = grid.x;
                // Centres the rectangle on the pointer with integer division. A grid.x of 3 gives
                // x from -1 to 1, while 4 gives -2 to 1, so even sizes extend one cell further on
                // the negative side.
                int startX = -(sizeX / 2);
                sizeX = startX + sizeX;

                int sizeY = grid.y;
                int startY = -(sizeY / 2);
                sizeY = startY + sizeY;

                MapBlockData data;

                // One MapBlockData is built with only the field for the selected type set, and
                // that value is added under every key.
                data = new MapBlockData();

                if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block)
                {
                    data.block = (ushort)MapEditorManager.Instance.SelectedItem.id;
                }
                else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage)
                {
                    data.coverage = (ushort)MapEditorManager.Instance.SelectedItem.id;
                }
                else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore)
                {
                    data.ore = (ushort)MapEditorManager.Instance.SelectedItem.id;
                }

                for (int x = startX; x < sizeX; x++)
                {
                    for (int y = startY; y < sizeY; y++)
                    {
                        MapEditorManager.Instance.toPlace.Add(Utils.ConvertToKeySigned(x, y), data);
                    }
                }
            }
        }

        /// <summary>
        /// Picks what the placemark previews, in priority order: the selection while selecting or
        /// while Left Alt is held, then toPlace for block, coverage and ore, then a sprite or
        /// entity for the other types.
        /// </summary>
        public override void UpdatePlaceMark()
        {
            if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.None)
            {
                return;
            }

            // Prioritize selection in movement check

            if (MapEditorManager.Instance.Selecting || Input.GetKey(KeyCode.LeftAlt))
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.selection);
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block || MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage || MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore)
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.toPlace);
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Decoration)
            {
                // Decoration items are cast to Misc for their placemark sprite and offset; the
                // side is always Left here.
                MapEditorManager.Instance.placemark.SetSprite(((Misc)MapEditorManager.Instance.SelectedItem).placeMark, ((Misc)MapEditorManager.Instance.SelectedItem).placeMarkPosition, SideDirection.Left);
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Liquid)
            {
                // Liquids preview their icon with no offset.
                MapEditorManager.Instance.placemark.SetSprite(MapEditorManager.Instance.SelectedLiquid.icon, Vector2.zero, SideDirection.Left);
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Entity)
            {
                MapEditorManager.Instance.placemark.SetEntity(MapEditorManager.Instance.SelectedEntity);
            }
        }

        public override bool ShouldShowPlaceMark
        {
            get
            {
                return MapEditorManager.Instance.SelectedType != MapEditorManager.TypeSelected.None;
            }
        }

        /// <summary>
        /// Always true while selecting. Block, coverage and ore are allowed anywhere. A decoration
        /// needs CheckMarkedBlocks to pass and CheckNeededBlocks to return anything but -1 at the
        /// pointer's chunk block. Liquid and entity return false.
        /// </summary>
        public override bool IsPlaceMarkAllowed
        {
            get
            {
                if (MapEditorManager.Instance.Selecting) return true;

                // The chunk block is fetched before the type check, so it is looked up for every
                // type.
                ChunkBlock cb = Planet.Instance.GetChunkBlock();

                if (
                    (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block ||
                    MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage ||
                    MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore) ||
                    (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Decoration &&
                    cb.chunk.CheckMarkedBlocks(((Misc)MapEditorManager.Instance.SelectedItem).markedBlocks, cb.x, cb.y) &&
                    cb.chunk.CheckNeededBlocks(((Misc)MapEditorManager.Instance.SelectedItem).neededBlocks, cb.x, cb.y) != -1)
                    )
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// These overrides forward to fillOverlap or grid and do not rebuild toPlace here.
        /// </summary>
        public override void SelectFill()
        {
            fillOverlap.SelectFill();
        }

        public override void SelectOverlap()
        {
            fillOverlap.SelectOverlap();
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

        /// <summary>
        /// Flips bothLayers and recolours its button with the MapTools colours, using the same
        /// ColorBlock copy and assign as FillOverlap.
        /// </summary>
        public override void ToogleBothLayers()
        {
            bothLayers = !bothLayers;

            UnityEngine.UI.ColorBlock bothColorBlock = bothLayersButton.colors;
            bothColorBlock.normalColor = bothLayers ? mapTools.selected : mapTools.unselected;
            bothColorBlock.highlightedColor = bothLayers ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
            bothLayersButton.colors = bothColorBlock;
        }
    }
}
