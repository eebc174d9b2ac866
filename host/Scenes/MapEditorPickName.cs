// Host side: names a pick of the editor's lists after what it holds (Pick<item id>, Liquid<liquid id>, Entity<entity id>),
// so that the input line "click NAME" finds it, as a user finds it by its icon.
using MapEditor;
using UnityEngine;

public class MapEditorPickName : MonoBehaviour
{
	void Start()
	{
		ItemPick item = GetComponent<ItemPick>();
		LiquidPick liquid = GetComponent<LiquidPick>();
		EntityPick entity = GetComponent<EntityPick>();
		if (item != null && item.Item != null)
			gameObject.name = "Pick" + item.Item.id;
		else if (liquid != null && liquid.Liquid != null)
			gameObject.name = "Liquid" + (int)liquid.Liquid.id;
		else if (entity != null && entity.Entity != null)
			gameObject.name = "Entity" + entity.Entity.id;
	}
}
