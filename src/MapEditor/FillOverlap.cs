/*
 * Serializable pair of toggle buttons held inside a map tool. It records whether placement fills
 * or overlaps, colouring the chosen button with the selected colours of MapTools and the other
 * with the unselected ones. Init must run before either Select method, since both read their
 * colours from mapTools.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    [System.Serializable]
    public class FillOverlap
    {
        public enum Type
        {
            Fill,
            Overlap
        }

        public Type type;
        public Button fillButton;
        public Button overlapButton;

        MapTools mapTools;

        public void Init(MapTools tools)
        {
            mapTools = tools;

            // Re-applies the serialized starting type so the buttons show it from the start.
            if (type == Type.Fill)
            {
                SelectFill();
            }
            else
            {
                SelectOverlap();
            }
        }

        public void SelectFill()
        {
            type = Type.Fill;

            // ColorBlock is a struct, so it is copied, changed and assigned back for the button to
            // pick up the new colours.
            ColorBlock fillColorBlock = fillButton.colors;
            fillColorBlock.normalColor = mapTools.selected;
            fillColorBlock.highlightedColor = mapTools.selectedHighlight;
            fillButton.colors = fillColorBlock;

            ColorBlock overlapColorBlock = overlapButton.colors;
            overlapColorBlock.normalColor = mapTools.unselected;
            overlapColorBlock.highlightedColor = mapTools.unselectedHightlight;
            overlapButton.colors = overlapColorBlock;
        }

        public void SelectOverlap()
        {
            type = Type.Overlap;

            ColorBlock fillColorBlock = fillButton.colors;
            fillColorBlock.normalColor = mapTools.unselected;
            fillColorBlock.highlightedColor = mapTools.unselectedHightlight;
            fillButton.colors = fillColorBlock;

            ColorBlock overlapColorBlock = overlapButton.colors;
            overlapColorBlock.normalColor = mapTools.selected;
            overlapColorBlock.highlightedColor = mapTools.selectedHighlight;
            overlapButton.colors = overlapColorBlock;
        }
    }
}
