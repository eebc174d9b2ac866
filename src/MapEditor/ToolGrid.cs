/*
 * Grid size for a map editor tool, read as x and y from two IntPopup controls and changed one step
 * at a time by the Increase and Decrease methods.
 */
using UnityEngine;

namespace MapEditor
{
    public class ToolGrid : MonoBehaviour
    {
        public IntPopup width;
        public IntPopup height;

        public int x { get { return width.GetValue(); } }
        public int y { get { return height.GetValue(); } }

        public void IncreaseX()
        {
            width.IncreaseValue();
        }

        public void DecreaseX()
        {
            width.DecreaseValue();
        }

        public void IncreaseY()
        {
            height.IncreaseValue();
        }

        public void DecreaseY()
        {
            height.DecreaseValue();
        }
    }
}
