/*
 * Lets a drag handle resize a Panel: dragging up lowers its maxHeight and reapplies the size, and
 * releasing snaps maxHeight to the applied height.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MapEditor
{
    public class ResizePanel: MonoBehaviour, IDragHandler, IEndDragHandler
    {
        public Panel panel;

        public void OnDrag(PointerEventData eventData)
        {
            panel.maxHeight -= eventData.delta.y;
            panel.SetSize();
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            panel.AdjustMaxSize();
        }
    }
}
