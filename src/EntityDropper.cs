/*
 * Spawns pickups when the entity on the same GameObject dies: Start subscribes DropItems to that
 * entity's Death event, and each death rolls every entry of the entity data's drop list through
 * GenerateDrop, creating one pickup block per unit of the rolled quantity, each given the rolled
 * item.
 */
using UnityEngine;
using EntityManager;

public class EntityDropper : MonoBehaviour {

    private Entity entity;

    // Use this for initialization
    void Start () {
        entity = GetComponent<Entity>();
        entity.Death += DropItems;
    }

    private void DropItems(object sender, DamageInfoEventArgs args)
    {
        for (int i = 0; i < entity.entityData.drops.Count; i++)
        {
            ItemQuantity item = entity.entityData.drops[i].GenerateDrop();
            if (item.quantity > 0)
            {
                for (int j = 0; j < item.quantity; j++)
                {
                    // Each pickup lands up to 0.4 to either side of the targetable point and
                    // between 0.2 below and 0.4 above it, at z 0.
                    var pickup = Instantiate(GameManager.Instance.pickupBlock, 
                        new Vector3(entity.TargetablePosition.x + Random.Range(-0.4f, 0.4f), entity.TargetablePosition.y + Random.Range(-0.2f, 0.4f), 0), 
                        Quaternion.identity);
                    pickup.transform.eulerAngles = new Vector3(0, 0, Random.Range(30, -30));
                    Pickup pickupScript = pickup.GetComponent<Pickup>();
                    pickupScript.Item = item.item;
                }
            }
        }
    }
}
