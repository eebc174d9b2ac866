/*
 * Base class for one editor tool. It holds the tool's button, an optional options panel and a
 * reference to the MapTools owner that Init sets. Select hands the tool back to that owner so it
 * becomes the active one, and the owner shows or hides the options panel through EnableOptions and
 * DisableOptions. Every input hook below is virtual and does nothing here, so a subclass overrides
 * only the hooks it reacts to.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class MapTool : MonoBehaviour
    {
        public Button button;
        public RectTransform toolOptions;
        /// <summary>
        /// Null until Init runs, and Select depends on it, so Init must come first; MapTools.Start
        /// calls it for each listed tool.
        /// </summary>
        protected MapTools mapTools;

        public virtual void Init(MapTools mapTools)
        {
            this.mapTools = mapTools;
        }
        
        public void Select()
        {
            mapTools.SelectTool(this);
        }
        
        /// <summary>
        /// toolOptions may be left unassigned, and the Unity object check then skips the panel, so
        /// a tool without options can still be selected or deselected.
        /// </summary>
        public void EnableOptions()
        {
            if(toolOptions)
            {
                toolOptions.gameObject.SetActive(true);
            }
        }
        
        public void DisableOptions()
        {
            if(toolOptions)
            {
                toolOptions.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Both place-mark flags default to false, so a tool that does not override them reports no
        /// place mark.
        /// </summary>
        public virtual bool ShouldShowPlaceMark
        {
            get
            {
                return false;
            }
        }
        
        public virtual bool IsPlaceMarkAllowed
        {
            get
            {
                return false;
            }
        }
        
        public virtual void PlaceItem(bool isBack)
        {
            return;
        }
        
        public virtual void PlaceSelection(bool isBack)
        {
            return;
        }
        
        public virtual void UpdatePlaceItem()
        {
            return;
        }
        
        public virtual void UpdatePlaceMark()
        {
            return;
        }
        
        public virtual void SelectFill()
        {
            return;
        }
        
        public virtual void SelectOverlap()
        {
            return;
        }
        
        public virtual void ToogleFront()
        {
            return;
        }
        
        public virtual void ToogleBack()
        {
            return;
        }
        
        public virtual void ToogleItem()
        {
            return;
        }
        
        public virtual void ToogleCoverage()
        {
            return;
        }
        
        public virtual void ToogleOre()
        {
            return;
        }
        
        public virtual void ToogleLiquid()
        {
            return;
        }
        
        public virtual void ToogleEntity()
        {
            return;
        }
        
        public virtual void IncreaseX()
        {
            return;
        }
        
        public virtual void DecreaseX()
        {
            return;
        }
        
        public virtual void IncreaseY()
        {
            return;
        }
        
        public virtual void DecreaseY()
        {
            return;
        }
        
        public virtual void ToogleBothLayers()
        {
            return;
        }
    }
}
