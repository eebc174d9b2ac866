/*
 * Stores one entity type's settings as a Unity asset; PreloadData loads its skeleton data early
 * when a skeleton asset is assigned.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EntityManager {
    [System.Serializable]
    public class EntityData : ScriptableObject
    {
        public int id;
        public string entityName;

        public Sprite icon;

        public Entity prefab;
        public SkeletonDataAsset asset;

        public bool flyer;

        public int width, height;
        public int density = 1;

        public List<Drop> drops = new List<Drop>();

        public void PreloadData()
        {
            // Unity's bool check skips unassigned or destroyed assets.
            if (asset)
            {
                asset.GetSkeletonData(true);
            }
        }
    }
}
