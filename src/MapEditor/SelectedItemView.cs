/*
 * Shows the icon and translated name of the map editor's current selection. Start registers this
 * view with MapEditorManager, then UpdateSelectedItem switches on the selected type: blocks,
 * coverage, ore and decoration read the selected item, while liquids and entities read their own
 * icon and name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class SelectedItemView : MonoBehaviour
    {
        public Image icon;
        public Text text;

        private void Start()
        {
            MapEditorManager.Instance.selectedItemView = this;
        }

        public void UpdateSelectedItem()
        {
            // Other selected types leave the icon and text unchanged.
            switch(MapEditorManager.Instance.SelectedType)
            {
                case MapEditorManager.TypeSelected.Block:
                case MapEditorManager.TypeSelected.Coverage:
                case MapEditorManager.TypeSelected.Ore:
                case MapEditorManager.TypeSelected.Decoration:
                    icon.sprite = MapEditorManager.Instance.SelectedItem.inventoryIcon;
                    // GetItemName looks up the item name plus " Name", else returns the item name
                    // itself.
                    text.text = LanguageManager.Instance.GetItemName(MapEditorManager.Instance.SelectedItem);
                    break;
                case MapEditorManager.TypeSelected.Liquid:
                    icon.sprite = MapEditorManager.Instance.SelectedLiquid.icon;
                    text.text = LanguageManager.Instance.GetLanguageString(MapEditorManager.Instance.SelectedLiquid.name);
                    break;
                case MapEditorManager.TypeSelected.Entity:
                    icon.sprite = MapEditorManager.Instance.SelectedEntity.icon;
                    text.text = LanguageManager.Instance.GetLanguageString(MapEditorManager.Instance.SelectedEntity.entityName);
                    break;
            }
        }
    }
}
