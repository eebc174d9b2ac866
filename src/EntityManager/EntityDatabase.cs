using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using System.Collections.Generic;
using System.IO;
using System;
namespace EntityManager
{
    [System.Serializable]
    public class EntityDatabase : ScriptableObject, ISerializationCallbackReceiver
    {
    #if UNITY_EDITOR
        [MenuItem("Assets/Create/Entity Database")]
        public static EntityDatabase Create()
        {
            if (!Directory.Exists("Assets/Resources/Database"))
            {
                Directory.CreateDirectory("Assets/Resources/Database");
            }
            if (AssetDatabase.LoadAssetAtPath("Assets/Resources/Database/EntityDatabase.asset", typeof(EntityDatabase)) == null)
            {
                EntityDatabase asset = ScriptableObject.CreateInstance<EntityDatabase>();
                AssetDatabase.CreateAsset(asset, "Assets/Resources/Database/EntityDatabase.asset");
                AssetDatabase.SaveAssets();
                AssetDatabase.Refresh();
                return asset;
            }
            return null;
        }

    #endif

        public static EntityDatabase Instance
        {
            get
            {
                if (!Directory.Exists("Assets/Resources/Database"))
                {
                    Directory.CreateDirectory("Assets/Resources/Database");
                }

                EntityDatabase cdb = (EntityDatabase)Resources.Load("Database/EntityDatabase", typeof(EntityDatabase));
                if (cdb == null)
                {
                    cdb = EntityDatabase.CreateInstance<EntityDatabase>();
                }
                return cdb;
            }
        }

        [HideInInspector]
        [SerializeField]
        int lastID = 0;
        public Dictionary<int, EntityData> entities = new Dictionary<int, EntityData>();

        public void Add(EntityData entity)
        {
            this.entities.Add(entity.id, entity);
        }

        public void Delete(int key)
        {
            Delete(this.entities[key]);
        }

        public void Delete(EntityData entity)
        {
            this.entities.Remove(entity.id);
        }

        public int GenerateID()
        {
            this.lastID++;
            return this.lastID;
        }

        [SerializeField]
        private List<int> _keys = new List<int>();
        [SerializeField]
        private List<EntityData> _values = new List<EntityData>();

        public void OnBeforeSerialize()
        {
            this._keys.Clear();
            this._values.Clear();

            foreach (KeyValuePair<int, EntityData> kvp in this.entities)
            {
                this._keys.Add(kvp.Key);
                this._values.Add(kvp.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            entities = new Dictionary<int, EntityData>();

            for (int i = 0; i != Mathf.Min(this._keys.Count, this._values.Count); i++)
            {
                entities.Add(this._keys[i], this._values[i]);
            }
        }
    }
}
