/*
 * Shows a two-digit minute taken from MapEditorManager and lets the mouse wheel change it. Whole
 * hours carry into the linked Hour object before the minute is written back to the manager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MapEditor
{
    public class Minute: MonoBehaviour, IScrollHandler
    {
        public Text text;
        public Hour hour;
        private int minute;

        private void Start()
        {
            minute = MapEditorManager.Instance.Minute;
            UpdateText();
        }
        
        public void UpdateText()
        {
            // Pads single digits, so 7 shows as "07".
            text.text = (((minute < 10)) ? "0" : string.Empty) + minute.ToString();
        }

        public void OnScroll(PointerEventData eventData)
        {
            minute += (int)eventData.scrollDelta.y;
            // Wraps into 0..59: from 58, a scroll of +3 gives 61, which becomes 1 with one
            // AddHour(1).
            while(minute > 59)
            {
                minute -= 60;
                hour.AddHour(1);
            }
            while(minute < 0)
            {
                minute += 60;
                hour.AddHour(-1);
            }
            UpdateText();
            MapEditorManager.Instance.Minute = minute;
        }
    }
}
