// Part of the Unity stand-in's Object.Instantiate: a deep copy of a GameObject tree by Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class ObjectCloner
	{
		static readonly Assembly stubs = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		sealed class RefComparer : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
		}

		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (ReferenceEquals(original, null) || original.isDestroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject root = original as GameObject;
			if (ReferenceEquals(root, null) && original is Component)
				root = ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(new RefComparer());
			if (ReferenceEquals(root, null))
			{
				// A ScriptableObject or other plain asset: a copy of its fields.
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			List<GameObject> made = new List<GameObject>();
			GameObject clone = CloneTree(root, null, map, made);
			clone.name = root.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform))
					CopyFields(from, pair.Value, map, 0);
			}
			Transform t = clone.transform;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			if (!placed && root.transform.m_Parent != null)
			{
				position = root.transform.position;
				rotation = root.transform.rotation;
				placed = true;
			}
			if (placed)
			{
				t.position = position;
				t.rotation = rotation;
			}

			// Now the copies live: register them, then Awake/OnEnable where active.
			if (!clone.isAsset)
			{
				foreach (GameObject go in made)
				{
					foreach (Component c in go.components)
						EngineLoop.Register(c);
				}
				Physics2D.TransformChanged(t);
				foreach (GameObject go in made)
				{
					if (go.isDestroyed || !go.activeInHierarchy)
						continue;
					foreach (Component c in go.components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && !mb.isDestroyed)
							EngineLoop.Awaken(mb);
					}
				}
			}
			object result;
			map.TryGetValue(original, out result);
			return (Object)result;
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<GameObject> made)
		{
			GameObject go = new GameObject(src.name, src.transform is RectTransform);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			made.Add(go);
			map[src] = go;
			Transform st = src.transform;
			Transform t = go.transform;
			map[st] = t;
			t.m_LocalPosition = st.m_LocalPosition;
			t.m_LocalRotation = st.m_LocalRotation;
			t.m_LocalScale = st.m_LocalScale;
			RectTransform srt = st as RectTransform;
			if (srt != null)
			{
				((RectTransform)t).sizeDelta = srt.sizeDelta;
				((RectTransform)t).anchoredPosition = srt.anchoredPosition;
			}
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			foreach (Component c in src.components)
			{
				if (c is Transform || c.isDestroyed)
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = go;
				Behaviour b = c as Behaviour;
				if (b != null)
					((Behaviour)copy).m_Enabled = b.m_Enabled;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in st.m_Children)
			{
				if (!child.m_GameObject.isDestroyed)
					CloneTree(child.m_GameObject, t, map, made);
			}
			return go;
		}

		// The fields Instantiate copies, from the most-derived type down to (not including) the engine's base classes.
		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] result;
			lock (fieldCache)
			{
				if (fieldCache.TryGetValue(type, out result))
					return result;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (t.Assembly == stubs)
					{
						list.Add(f);
						continue;
					}
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
						continue;
					if (f.IsInitOnly || !Serializable(f.FieldType))
						continue;
					list.Add(f);
				}
			}
			result = list.ToArray();
			lock (fieldCache)
				fieldCache[type] = result;
			return result;
		}

		// Unity's rule for what a serialized field may hold.
		internal static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			// A jagged array or a list of lists passes here, because the element check recurses;
			// Unity does not serialize nested arrays or lists, so its clone leaves such fields
			// empty.
			if (t.IsArray)
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Serializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsSealed)
				return false;
			if (t.Assembly == stubs)
				return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			// A null stays null here; Unity's serializer cannot hold null for a serializable plain
			// class, so its clone gets a new default instance in such a field.
			if (v == null)
				return null;
			Type type = v.GetType();
			if (type.IsPrimitive || type.IsEnum || v is string)
				return v;
			Object o = v as Object;
			if (!ReferenceEquals(o, null))
			{
				object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Delegate d = v as Delegate;
			if (d != null)
			{
				// Listeners on objects of the tree follow them to the copies (as Unity's persistent listeners do).
				Delegate result = null;
				foreach (Delegate one in d.GetInvocationList())
				{
					object target;
					Delegate rebound = one;
					if (one.Target != null && map.TryGetValue(one.Target, out target) && !one.Method.IsStatic)
						rebound = Delegate.CreateDelegate(one.GetType(), target, one.Method);
					result = Delegate.Combine(result, rebound);
				}
				return result;
			}
			if (depth > 10)
				return null;
			object done;
			// An object already copied gives back its copy, so one plain object, array or list
			// held by two fields stays shared in the clone; Unity serializes these inline, so its
			// clone holds two separate copies.
			if (!type.IsValueType && map.TryGetValue(v, out done))
				return done;
			Array array = v as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				map[v] = copy;
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				map[v] = list;
				foreach (object item in (IList)v)
					list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			if (type.IsValueType)
			{
				if (type.Assembly == stubs || type.IsPrimitive)
					return v;
				object copy = Activator.CreateInstance(type);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			if (type.Assembly == stubs || type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
			{
				object copy = RuntimeHelpers.GetUninitializedObject(type);
				ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (ctor != null)
				{
					try
					{
						ctor.Invoke(copy, null);
					}
					catch (TargetInvocationException)
					{
					}
				}
				map[v] = copy;
				if (type.Assembly == stubs)
				{
					for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					{
						foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
					}
				}
				else
					CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			// Anything else (dictionaries, system objects) is shared, as a reference.
			return v;
		}
	}
}
