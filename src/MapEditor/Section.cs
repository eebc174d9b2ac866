/*
 * On Awake, each child Panel gets a reference to this section. On Start, and each time
 * UpdatePanels is called, every panel sets its size.
 */
using UnityEngine;

namespace MapEditor
{
    public class Section : MonoBehaviour
    {
        private Panel[] panels;

        private void Awake()
        {
            panels = GetComponentsInChildren<Panel>();
            foreach(Panel panel in panels)
            {
                panel.Init(this);
            }
        }

        private void Start()
        {
            UpdatePanels();
        }

        public void UpdatePanels()
        {
            foreach(Panel panel in panels)
            {
                panel.SetSize();
            }
        }
    }
}
