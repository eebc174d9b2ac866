/*
 * Integer field with a dropdown of options and step buttons. The displayed text is the value
 * itself and is parsed back with int.Parse whenever it is read or stepped. Every change calls
 * MapEditorManager.Instance.UpdatePlaceItem.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class IntPopup : MonoBehaviour
    {
        public Text fieldText;
        public RectTransform options;
        public int min = 1;
        public int max = 20;

        /// <summary>
        /// Text chosen from the options is taken as given, not clamped to min and max, and the
        /// options close.
        /// </summary>
        public void SetText(string text)
        {
            fieldText.text = text;

            Close();

            MapEditorManager.Instance.UpdatePlaceItem();
        }

        public void Open()
        {
            options.gameObject.SetActive(true);
        }

        public void Close()
        {
            options.gameObject.SetActive(false);
        }

        public void Toogle()
        {
            options.gameObject.SetActive(!options.gameObject.activeInHierarchy);
        }

        public int GetValue()
        {
            return int.Parse(fieldText.text);
        }

        public void IncreaseValue()
        {
            int value = int.Parse(fieldText.text);

            // Steps stay within min and max: at 20 with max 20, increasing leaves 20.
            value = Mathf.Clamp(value + 1, min, max);

            fieldText.text = value.ToString();

            MapEditorManager.Instance.UpdatePlaceItem();
        }

        public void DecreaseValue()
        {
            int value = int.Parse(fieldText.text);

            value = Mathf.Clamp(value - 1, min, max);

            fieldText.text = value.ToString();

            MapEditorManager.Instance.UpdatePlaceItem();
        }
    }
}
