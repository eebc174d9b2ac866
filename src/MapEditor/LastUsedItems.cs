/*
 * Keeps a most-recent-first row of item picks as children of this object, and registers itself
 * with the editor manager on Start so AddLastUsed can reach it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor{
	public class LastUsedItems : MonoBehaviour{
		public GameObject itemPickPrefab;
		public int maxItems = 16;

		void Start(){
			MapEditorManager.Instance.lastUsedItems = this;
		}

		public void AddLastUsed(Item item){
			ItemPick itemPick;
			for (int i=0; i<transform.childCount; i++){
				itemPick = transform.GetChild(i).GetComponent<ItemPick>();
				if (itemPick.Item == item){
					itemPick.transform.SetSiblingIndex(0);
					return;
				}
			}

			if (transform.childCount < maxItems){
				GameObject pick = Instantiate(itemPickPrefab);
				itemPick = pick.GetComponent<ItemPick>();
				itemPick.SetItem(item);
				itemPick.lastUsedFlag = true;
				pick.transform.SetParent(transform, false);
				pick.transform.SetSiblingIndex(0);

			} else {
				// When the row is full, the last child, the least recently used, is given the new
				// item instead of creating another.
				Transform lastChild = transform.GetChild(transform.childCount - 1);
				lastChild.GetComponent<ItemPick>().SetItem(item);
				lastChild.SetSiblingIndex(0);
			}
		}
	}
}
