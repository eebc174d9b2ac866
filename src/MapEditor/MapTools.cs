/*
 * Keeps the list of editor tools and the index of the active one, and routes every editing command
 * to that tool. Start colors the buttons and shows only the active tool's options, then gives each
 * tool a reference back to this object. Selecting by index or by tool instance updates the index,
 * recolors the buttons and then calls MapEditorManager.Instance.UpdatePlaceItem. All the
 * forwarding members read tools[selectedTool], so selectedTool must stay a valid index into tools.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace MapEditor
{
    public class MapTools: MonoBehaviour
    {
        /// <summary>
        /// Index into tools, set in the inspector and changed by SelectTool; a value outside
        /// 0..tools.Count-1 makes every forwarding member throw.
        /// </summary>
        public int selectedTool;
        public List<MapTool> tools;
        public Color selected;
        public Color unselected;
        public Color selectedHighlight;
        public Color unselectedHightlight;

        private void Start()
        {
            // Runs before the tools are initialised; EnableOptions and DisableOptions only touch
            // toolOptions, so they do not need the reference that Init stores.
            MarkSelectedButton();
            foreach(MapTool tool in tools)
            {
                tool.Init(this);
            }
        }
        
        /// <summary>
        /// With a valid index, exactly one button gets the selected colors and one options panel is
        /// shown: with three tools and selectedTool 1, tools 0 and 2 are dimmed and hidden.
        /// </summary>
        public void MarkSelectedButton()
        {
            for(int i = 0; i < tools.Count; i++)
            {
                SetButtonColor(tools[i].button, i == selectedTool);
                if(i == selectedTool)
                {
                    tools[i].EnableOptions();
                }
                else
                {
                    tools[i].DisableOptions();
                }
            }
        }

        public void SetButtonColor(Button button, bool active)
        {
            // ColorBlock is a struct, so a copy is edited and assigned back; a field of the
            // returned value cannot be changed on the button directly.
            ColorBlock cb = button.colors;
            cb.normalColor = (active) ? selected : unselected;
            cb.highlightedColor = (active) ? selectedHighlight : unselectedHightlight;
            button.colors = cb;
        }
        
        public void SelectTool(int index)
        {
            // There is no range check here, so the caller must pass a valid index.
            selectedTool = index;
            MarkSelectedButton();
            MapEditorManager.Instance.UpdatePlaceItem();
        }
        
        public void SelectTool(MapTool tool)
        {
            // If tool is not in the list, the index and colors stay as they were, but
            // UpdatePlaceItem is still called.
            for(int i = 0; i < tools.Count; i++)
            {
                if(tools[i] == tool)
                {
                    selectedTool = i;
                    MarkSelectedButton();
                }
            }
            MapEditorManager.Instance.UpdatePlaceItem();
        }
        
        /// <summary>
        /// From here on, members only forward to the active tool, so their effect depends on its
        /// overrides; base MapTool answers false and does nothing.
        /// </summary>
        public bool ShouldShowPlaceMark
        {
            get
            {
                return tools[selectedTool].ShouldShowPlaceMark;
            }
        }
        
        public bool IsPlaceMarkAllowed
        {
            get
            {
                return tools[selectedTool].IsPlaceMarkAllowed;
            }
        }
        
        public void PlaceItem(bool isBack)
        {
            tools[selectedTool].PlaceItem(isBack);
        }
        
        public void PlaceSelection(bool isBack)
        {
            tools[selectedTool].PlaceSelection(isBack);
        }
        
        public void UpdatePlaceItem()
        {
            tools[selectedTool].UpdatePlaceItem();
        }
        
        public void UpdatePlaceMark()
        {
            tools[selectedTool].UpdatePlaceMark();
        }
        
        public void SelectFill()
        {
            tools[selectedTool].SelectFill();
        }
        
        public void SelectOverlap()
        {
            tools[selectedTool].SelectOverlap();
        }
        
        public void ToogleFront()
        {
            tools[selectedTool].ToogleFront();
        }
        
        public void ToogleBack()
        {
            tools[selectedTool].ToogleBack();
        }
        
        public void ToogleItem()
        {
            tools[selectedTool].ToogleItem();
        }
        
        public void ToogleCoverage()
        {
            tools[selectedTool].ToogleCoverage();
        }
        
        public void ToogleOre()
        {
            tools[selectedTool].ToogleOre();
        }
        
        public void ToogleLiquid()
        {
            tools[selectedTool].ToogleLiquid();
        }
        
        public void ToogleEntity()
        {
            tools[selectedTool].ToogleEntity();
        }
        
        public void IncreaseX()
        {
            tools[selectedTool].IncreaseX();
        }
        
        public void DecreaseX()
        {
            tools[selectedTool].DecreaseX();
        }
        
        public void IncreaseY()
        {
            tools[selectedTool].IncreaseY();
        }
        
        public void DecreaseY()
        {
            tools[selectedTool].DecreaseY();
        }
        
        public void ToogleBothLayers()
        {
            tools[selectedTool].ToogleBothLayers();
        }
    }
}
