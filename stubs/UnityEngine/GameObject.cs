// Stand-in for UnityEngine.GameObject: components, active state, tag, layer; AddComponent runs Awake/OnEnable at once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		// Built while EngineLoop.PrefabMode is on: an asset, outside the scene; only its copies live.
		internal bool isAsset;
		internal bool dontDestroyOnLoad;
		internal bool destroyQueued;
		string m_Tag = "Untagged";
		int m_Layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		// As in Unity: a RectTransform among the types makes the object's transform a RectTransform; the others are added.
		public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
		{
			foreach (Type t in components)
			{
				if (t != typeof(RectTransform) && t != typeof(Transform))
					AddComponent(t);
			}
		}

		internal GameObject(string name, bool rectTransform)
		{
			this.name = name;
			isAsset = EngineLoop.PrefabMode;
			m_Transform = rectTransform ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			components.Add(m_Transform);
			EngineLoop.RegisterGameObject(this);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is taken here, unlike Unity, which throws when the tag is not defined in
			// the tag manager.
			set { m_Tag = value; }
		}

		public int layer
		{
			get { return m_Layer; }
			// Any int is kept here, unlike Unity, which only accepts layers 0 to 31 and logs an
			// error for others.
			set { m_Layer = value; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform t = m_Transform;
				while (t != null)
				{
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
					t = t.m_Parent;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			EngineLoop.ActivationChanged(this, was);
		}

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		public static GameObject FindWithTag(string tag)
		{
			return EngineLoop.FindWithTag(tag);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				// Only the first type of each RequireComponent is added in this stub; Unity also
				// adds its second and third types.
				Type t = ((RequireComponent)a).m_Type0;
				if (t != null && GetComponent(t) == null)
					AddComponent(t);
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			components.Add(c);
			EngineLoop.ComponentAdded(c);
			return c;
		}

		internal Component GetComponent(Type type)
		{
			for (int i = 0; i < components.Count; i++)
			{
				Component c = components[i];
				if (!c.isDestroyed && type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			for (int i = 0; i < components.Count; i++)
			{
				Component c = components[i];
				if (!c.isDestroyed && c is T)
					return (T)(object)c;
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			for (int i = 0; i < components.Count; i++)
			{
				Component c = components[i];
				if (!c.isDestroyed && c is T)
					list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		// Self first, then the children depth-first; inactive objects are skipped, as in Unity.
		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy)
				return default(T);
			return FindInChildren<T>(this);
		}

		static T FindInChildren<T>(GameObject go)
		{
			T found = go.GetComponent<T>();
			if (found != null)
				return found;
			List<Transform> children = go.m_Transform.m_Children;
			for (int i = 0; i < children.Count; i++)
			{
				GameObject child = children[i].m_GameObject;
				if (!child.m_ActiveSelf || child.isDestroyed)
					continue;
				found = FindInChildren<T>(child);
				if (found != null)
					return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			List<T> list = new List<T>();
			if (activeInHierarchy)
				CollectInChildren(this, list);
			return list.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, List<T> list)
		{
			list.AddRange(go.GetComponents<T>());
			List<Transform> children = go.m_Transform.m_Children;
			for (int i = 0; i < children.Count; i++)
			{
				GameObject child = children[i].m_GameObject;
				if (child.m_ActiveSelf && !child.isDestroyed)
					CollectInChildren(child, list);
			}
		}

		// Self, then up the parents.
		public T GetComponentInParent<T>()
		{
			Transform t = m_Transform;
			while (t != null)
			{
				if (t.m_GameObject.activeInHierarchy)
				{
					T found = t.m_GameObject.GetComponent<T>();
					if (found != null)
						return found;
				}
				t = t.m_Parent;
			}
			return default(T);
		}
	}
}
