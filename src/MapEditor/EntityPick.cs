/*
 * Holds one entity definition for a palette button: SetEntity, given an id or the data itself,
 * stores it and shows its icon and tooltip name, and PickEntity hands the stored entry to the
 * editor as the selected entity.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class EntityPick : MonoBehaviour
    {
        public TooltipCaller tooltip;
        public Image icon;
        private EntityManager.EntityData entity;

        public EntityManager.EntityData Entity
        {
            get
            {
                return entity;
            }
        }

        public void PickEntity()
        {
            MapEditorManager.Instance.SetSelectedEntity(this.Entity);
        }

        public void SetEntity(ushort id)
        {
            SetEntity(EntityManager.EntityDatabase.Instance.entities[id]);
        }

        public void SetEntity(EntityManager.EntityData entity)
        {
            this.entity = entity;
            icon.sprite = entity.icon;
            tooltip.langCode = entity.entityName;
        }
    }
}
