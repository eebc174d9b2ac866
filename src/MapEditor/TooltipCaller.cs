/*
 * While the pointer is over this UI element the shared tooltip shows the text for langCode;
 * leaving clears it by passing null.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MapEditor
{
    public class TooltipCaller : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string langCode;

        public void OnPointerEnter(PointerEventData eventData)
        {
            Tooltip.Instance.SetTooltip(langCode);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Tooltip.Instance.SetTooltip(null);
        }
    }
}
