/*
 * Palette button for one item. SetItem stores the item, shows its icon and sets the tooltip key to
 * the item name plus " Name". PickItem selects the item in MapEditorManager, passing the inverse
 * of lastUsedFlag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class ItemPick : MonoBehaviour
    {
        public TooltipCaller tooltip;
        public Image icon;
        public bool lastUsedFlag;

        private Item item;

        public Item Item
        {
            get
            {
                return item;
            }
        }

        public void PickItem()
        {
            MapEditorManager.Instance.SetSelectedItem(this.Item, !lastUsedFlag);
        }

        public void SetItem(int id)
        {
            SetItem(ItemDatabase.Instance.items[id]);
        }

        public void SetItem(Item item)
        {
            this.item = item;
            icon.sprite = item.inventoryIcon;
            tooltip.langCode = item.itemName + " Name";
        }
    }
}
