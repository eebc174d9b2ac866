/*
 * Shows the map editor's hour as two digits and changes it with the mouse wheel, writing each
 * change back to MapEditorManager.Instance.Hour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MapEditor
{
    public class Hour : MonoBehaviour, IScrollHandler
    {
        public Text text;
        int hour;

        void Start()
        {
            hour = MapEditorManager.Instance.Hour;

            UpdateText();
        }

        public void UpdateText()
        {
            text.text = ((hour < 10) ? "0" : string.Empty) + hour.ToString();
        }

        public void OnScroll(PointerEventData eventData)
        {
            // The scroll delta is truncated to int, so a delta with magnitude below 1 adds
            // nothing.
            AddHour((int)eventData.scrollDelta.y);
        }

        public void AddHour(int value)
        {
            hour += value;

            // Wraps into 0 to 23: 22 plus 3 gives 25, which becomes 1.
            while (hour > 23)
            {
                hour -= 24;
            }
            while (hour < 0)
            {
                hour += 24;
            }

            UpdateText();

            MapEditorManager.Instance.Hour = hour;
        }
    }
}
