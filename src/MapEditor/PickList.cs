/*
 * Fills its own transform with pick entries for the one category chosen by type. Init reads the
 * liquid, entity or item database, filters the entries for that category and creates one prefab
 * instance per entry. It does this through the private Instantiate overloads, each of which
 * parents the instance here and hands it its data. Start calls Init once; a further call adds
 * entries again beside the existing ones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MapEditor
{
    public class PickList : MonoBehaviour
    {
        public enum PickType
        {
            Block,
            Decoration,
            Coverage,
            Ore,
            Liquid,
            Entity,
        }

        public PickType type;
        public GameObject itemPickPrefab;
        public GameObject liquidPickPrefab;
        public GameObject entityPickPrefab;
        private List<Block> blocks = new List<Block>();
        private List<Misc> misc = new List<Misc>();

        private void Start()
        {
            Init();
        }

        public void Init()
        {
            // Liquids and entities come from their own databases and return early. Only entries
            // with an icon are listed, and entities whose name contains "Player" are left out.
            if(type == PickType.Liquid)
            {
                foreach(LiquidData liquid in LiquidDatabase.Instance.liquids.Values)
                {
                    if(liquid.icon)
                    {
                        Instantiate(liquid);
                    }
                }
                return;
            }
            if(type == PickType.Entity)
            {
                foreach(EntityManager.EntityData entity in EntityManager.EntityDatabase.Instance.entities.Values)
                {
                    if(entity.icon && !entity.entityName.Contains("Player"))
                    {
                        Instantiate(entity);
                    }
                }
                return;
            }
            // Coverage and ore entries are created in database order as they are found. Blocks and
            // decorations are only collected here and are created after sorting below.
            foreach(Item item in ItemDatabase.Instance.items.Values)
            {
                switch(type)
                {
                    case PickType.Block:
                        // A block also needs an inventory icon and an id below 2900; a decoration
                        // needs a prefab.
                        if(item is Block && item.inventoryIcon != null && item.id < 2900)
                            blocks.Add(item as Block);
                        break;
                    case PickType.Decoration:
                        if(item is Misc && (item as Misc).prefab != null)
                            misc.Add(item as Misc);
                        break;
                    case PickType.Coverage:
                        if(item is Coverage)
                            Instantiate(item);
                        break;
                    case PickType.Ore:
                        if(item is Ore)
                            Instantiate(item);
                        break;
                }
            }
            if(type == PickType.Block)
            {
                // Blocks are listed by orderId and decorations alphabetically by itemName, so
                // their pick order does not follow the database's enumeration order.
                blocks = blocks.OrderBy(b => b.orderId).ToList();
                foreach(Block b in blocks)
                {
                    Instantiate(b);
                }
            }
            else if(type == PickType.Decoration)
            {
                misc = misc.OrderBy(m => m.itemName).ToList();
                foreach(Misc mi in misc)
                {
                    Instantiate(mi);
                }
            }
        }

        private void Instantiate(Item item)
        {
            GameObject obj = Instantiate(itemPickPrefab);
            // worldPositionStays false keeps the prefab's local layout values rather than
            // preserving its world position under the new parent.
            obj.transform.SetParent(transform, false);
            obj.GetComponent<ItemPick>().SetItem(item);
        }

        private void Instantiate(LiquidData liquid)
        {
            GameObject obj = Instantiate(liquidPickPrefab);
            obj.transform.SetParent(transform, false);
            obj.GetComponent<LiquidPick>().SetLiquid(liquid);
        }

        private void Instantiate(EntityManager.EntityData entity)
        {
            GameObject obj = Instantiate(entityPickPrefab);
            obj.transform.SetParent(transform, false);
            obj.GetComponent<EntityPick>().SetEntity(entity);
        }
    }
}
