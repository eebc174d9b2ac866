/*
 * Sizes a foldable panel inside its section's layout. The expanded flag and the pick list height
 * set the LayoutElement's minimum height, and each state change calls back to the section. Init
 * must run before any other member, since it fills le and section.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class Panel : MonoBehaviour
    {
        private LayoutElement le;
        private Section section;
        public RectTransform pickList;
        public Image foldArrow;
        public float minHeight = 106f;
        public float maxHeight = 278f;

        private bool expanded = true;

        public void Init(Section section)
        {
            le = GetComponent<LayoutElement>();
            this.section = section;
        }

        public void Expand()
        {
            expanded = true;
            section.UpdatePanels();
        }

        public void Contract()
        {
            expanded = false;
            section.UpdatePanels();
        }

        public void ToogleExpanded()
        {
            expanded = !expanded;
            section.UpdatePanels();
        }

        public void SetSize()
        {
            // Collapsed gives 24. Expanded gives 24 plus list height plus 6, at least minHeight
            // and at most the larger of minHeight and maxHeight, capped again at 1028 minus the
            // absolute vertical offset. With a 200 list, default limits and offset -900, 230
            // clamps to 128.
            le.minHeight = Mathf.Clamp(24 + (expanded ? pickList.sizeDelta.y + 6 : 0), (expanded ? minHeight : 24), Mathf.Min(Mathf.Max(minHeight, maxHeight), 1028f - Mathf.Abs((transform as RectTransform).anchoredPosition.y)));
            if(foldArrow)
            {
                foldArrow.transform.localEulerAngles = new Vector3(0, 0, expanded ? 180 : 0);
            }
        }

        public void AdjustMaxSize()
        {
            // Snaps maxHeight to the height actually applied, so a drag past the clamp limit
            // leaves no value beyond what is shown.
            maxHeight = le.minHeight;
            section.UpdatePanels();
        }
    }
}
