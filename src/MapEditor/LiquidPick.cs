/*
 * Shows one liquid as an icon with a tooltip keyed by its name, and on pick hands that liquid to
 * the editor manager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor{
	public class LiquidPick : MonoBehaviour{
		public TooltipCaller tooltip;
		public Image icon;

		LiquidData liquid;
		public LiquidData Liquid { get { return liquid; }}

		public void PickLiquid(){
			MapEditorManager.Instance.SetSelectedLiquid(Liquid);
		}

		public void SetLiquid(LiquidID id){
			SetLiquid(LiquidDatabase.Instance.liquids[id]);
		}

		public void SetLiquid(LiquidData liquid){
			this.liquid = liquid;
			icon.sprite = liquid.icon;
			tooltip.langCode = liquid.name;
		}
	}
}
