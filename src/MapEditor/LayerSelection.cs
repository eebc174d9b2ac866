/*
 * Holds one on/off flag per editing layer and keeps each layer's button colours in step with its
 * flag, using the colours of the MapTools passed to Init. Toggle methods flip a flag and then
 * recolour its button. Init must run before any toggle or check, since the checks read mapTools.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor{
	/// <summary>
	/// Serializable lets Unity store the flags and button references when this is a field of a
	/// serialized object.
	/// </summary>
	[Serializable]
	public class LayerSelection{
		public bool front;
		public bool back;
		public bool item;
		public bool coverage;
		public bool ore;
		public bool liquid;
		public bool entity;

		public Button frontButton;
		public Button backButton;
		public Button itemButton;
		public Button coverageButton;
		public Button oreButton;
		public Button liquidButton;
		public Button entityButton;

		private MapTools mapTools;

		/// <summary>
		/// Applies the starting colours to all seven buttons so they match whatever flag values
		/// were already set.
		/// </summary>
		public void Init(MapTools mapTools){
			this.mapTools = mapTools;
			CheckFront();
			CheckBack();
			CheckItem();
			CheckCoverage();
			CheckOre();
			CheckLiquid();
			CheckEntity();
		}

		/// <summary>
		/// Each toggle flips its flag and recolours only its own button.
		/// </summary>
		public void ToogleFront(){
			front = !front;
			CheckFront();
		}

		public void ToogleBack(){
			back = !back;
			CheckBack();
		}

		public void ToogleItem(){
			item = !item;
			CheckItem();
		}

		public void ToogleCoverage(){
			coverage = !coverage;
			CheckCoverage();
		}

		public void ToogleOre(){
			ore = !ore;
			CheckOre();
		}

		public void ToogleLiquid(){
			liquid = !liquid;
			CheckLiquid();
		}

		public void ToogleEntity(){
			entity = !entity;
			CheckEntity();
		}

		/// <summary>
		/// ColorBlock is a struct, so it is copied out, edited and assigned back; editing
		/// frontButton.colors in place would not reach the button.
		/// </summary>
		public void CheckFront(){
			ColorBlock colors = frontButton.colors;
			// Example: with front true the button rests at selected and hovers at
			// selectedHighlight; with front false it uses unselected and unselectedHightlight.
			colors.normalColor = front ? mapTools.selected : mapTools.unselected;
			colors.highlightedColor = front ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
			frontButton.colors = colors;
		}

		public void CheckBack(){
			ColorBlock colors = backButton.colors;
			colors.normalColor = back ? mapTools.selected : mapTools.unselected;
			colors.highlightedColor = back ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
			backButton.colors = colors;
		}

		public void CheckItem(){
			ColorBlock colors = itemButton.colors;
			colors.normalColor = item ? mapTools.selected : mapTools.unselected;
			colors.highlightedColor = item ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
			itemButton.colors = colors;
		}

		public void CheckCoverage(){
			ColorBlock colors = coverageButton.colors;
			colors.normalColor = coverage ? mapTools.selected : mapTools.unselected;
			colors.highlightedColor = coverage ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
			coverageButton.colors = colors;
		}

		public void CheckOre(){
			ColorBlock colors = oreButton.colors;
			colors.normalColor = ore ? mapTools.selected : mapTools.unselected;
			colors.highlightedColor = ore ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
			oreButton.colors = colors;
		}

		public void CheckLiquid(){
			ColorBlock colors = liquidButton.colors;
			colors.normalColor = liquid ? mapTools.selected : mapTools.unselected;
			colors.highlightedColor = liquid ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
			liquidButton.colors = colors;
		}

		public void CheckEntity(){
			ColorBlock colors = entityButton.colors;
			colors.normalColor = entity ? mapTools.selected : mapTools.unselected;
			colors.highlightedColor = entity ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
			entityButton.colors = colors;
		}
	}
}
