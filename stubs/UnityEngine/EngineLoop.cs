// Host-facing frame runner of the Unity stand-in (Unity's player loop): Frame() runs one frame, Reset() a fresh world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		// True after Application.Quit (OnApplicationQuit already sent and not cancelled).
		public static bool QuitRequested { get; internal set; }

		// While true, new GameObjects are assets (prefabs): outside the scene, no messages, never found or
		// destroyed by a scene load; Instantiate gives live copies.
		public static bool PrefabMode;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly Dictionary<Type, Messages> messageTables = new Dictionary<Type, Messages>();
		static bool needCompact;

		sealed class Invocation
		{
			public MonoBehaviour target;
			public MethodInfo method;
			public float next;
			public float rate;
		}

		// The message methods of one script type.
		sealed class Messages
		{
			public MethodInfo awake, onEnable, onDisable, start, update, lateUpdate, fixedUpdate, onDestroy, onApplicationQuit;
			public MethodInfo onTriggerEnter2D, onTriggerExit2D, onCollisionEnter2D, onCollisionStay2D;
		}

		public static void Frame()
		{
			Input.BeginFrame();
			Time.BeginFrame();
			RunStarts();
			while (Time.fixedTime <= Time.time && Time.timeScale > 0f)
			{
				Time.inFixedStep = true;
				foreach (MonoBehaviour mb in behaviours.ToArray())
				{
					if (mb.started && mb.activeAndEnabled)
						Send(mb, Table(mb).fixedUpdate);
				}
				Physics2D.Step(Time.fixedDeltaTime);
				Time.fixedTime += Time.fixedDeltaTime;
				Time.inFixedStep = false;
			}
			RunStarts();
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.started && mb.activeAndEnabled)
					Send(mb, Table(mb).update);
			}
			RunInvokes();
			RunCoroutines();
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.started && mb.activeAndEnabled)
					Send(mb, Table(mb).lateUpdate);
			}
			ProcessDestroyQueue();
			SceneManagement.SceneManager.ProcessPending();
			ProcessDestroyQueue();
			Compact();
			Time.EndFrame();
		}

		// Destroys every object (DontDestroyOnLoad and prefabs too) and clears time, input and pending work.
		public static void Reset()
		{
			PrefabMode = false;
			destroyQueue.Clear();
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.isDestroyed && go.transform.m_Parent == null)
					DestroyNow(go);
			}
			foreach (GameObject go in assets.ToArray())
			{
				if (!go.isDestroyed)
					MarkDestroyed(go);
			}
			assets.Clear();
			objects.Clear();
			components.Clear();
			behaviours.Clear();
			pendingStart.Clear();
			foreach (Coroutine c in coroutines)
				c.Stop();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			SceneManagement.SceneManager.Clear();
			Physics2D.Clear();
			Camera.cameras.Clear();
			Input.Clear();
			Time.Clear();
			Resources.Clear();
			Application.Clear();
			QuitRequested = false;
		}

		static readonly List<GameObject> assets = new List<GameObject>();

		internal static void RegisterGameObject(GameObject go)
		{
			if (go.isAsset)
				assets.Add(go);
			else
				objects.Add(go);
		}

		// A component was just attached (AddComponent): live ones get Awake/OnEnable when their object is active.
		internal static void ComponentAdded(Component c)
		{
			if (c.m_GameObject.isAsset)
				return;
			Register(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && c.m_GameObject.activeInHierarchy)
				Awaken(mb);
		}

		internal static void Register(Component c)
		{
			components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
				behaviours.Add(mb);
			Collider2D col = c as Collider2D;
			if (col != null)
				Physics2D.AddCollider(col);
			Rigidbody2D rb = c as Rigidbody2D;
			if (rb != null)
				Physics2D.AddBody(rb);
			Camera cam = c as Camera;
			if (cam != null)
				Camera.cameras.Add(cam);
		}

		internal static void Awaken(MonoBehaviour mb)
		{
			if (mb.awoken)
				return;
			mb.awoken = true;
			Send(mb, Table(mb).awake);
			if (mb.isDestroyed || !mb.m_Enabled || !mb.m_GameObject.activeInHierarchy)
				return;
			mb.enableSent = true;
			Send(mb, Table(mb).onEnable);
			if (!mb.started)
				pendingStart.Add(mb);
		}

		// activeInHierarchy of go (and so of its subtree) flipped: Awake/OnEnable or OnDisable and coroutines stop.
		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			if (go.isAsset || go.isDestroyed)
				return;
			bool now = go.activeInHierarchy;
			if (now == wasActive)
				return;
			Physics2D.TransformChanged(go.transform);
			ActivateTree(go, now, true);
		}

		static void ActivateTree(GameObject go, bool now, bool isRoot)
		{
			if (!isRoot && !go.m_ActiveSelf)
				return;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.isDestroyed)
					continue;
				if (now)
				{
					if (!mb.awoken)
						Awaken(mb);
					else if (mb.m_Enabled && !mb.enableSent)
					{
						mb.enableSent = true;
						Send(mb, Table(mb).onEnable);
						if (!mb.started)
							pendingStart.Add(mb);
					}
				}
				else
				{
					if (mb.enableSent)
					{
						mb.enableSent = false;
						Send(mb, Table(mb).onDisable);
					}
					mb.StopAllCoroutines();
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
				ActivateTree(child.m_GameObject, now, false);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.m_GameObject == null || b.m_GameObject.isAsset || b.isDestroyed)
				return;
			Collider2D col = b as Collider2D;
			if (col != null)
				Physics2D.ColliderChanged(col);
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.awoken || !mb.m_GameObject.activeInHierarchy)
				return;
			if (mb.m_Enabled && !mb.enableSent)
			{
				mb.enableSent = true;
				Send(mb, Table(mb).onEnable);
				if (!mb.started)
					pendingStart.Add(mb);
			}
			else if (!mb.m_Enabled && mb.enableSent)
			{
				mb.enableSent = false;
				Send(mb, Table(mb).onDisable);
			}
		}

		static void RunStarts()
		{
			while (pendingStart.Count > 0)
			{
				List<MonoBehaviour> list = pendingStart;
				pendingStart = new List<MonoBehaviour>();
				foreach (MonoBehaviour mb in list)
				{
					if (mb.started || mb.isDestroyed || !mb.activeAndEnabled)
						continue;
					mb.started = true;
					object result = Send(mb, Table(mb).start);
					IEnumerator routine = result as IEnumerator;
					if (routine != null && !mb.isDestroyed)
						mb.StartCoroutine(routine);
				}
			}
		}

		internal static void AddCoroutine(Coroutine c)
		{
			coroutines.Add(c);
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done)
					continue;
				MonoBehaviour owner = c.owner;
				if (owner.isDestroyed || !owner.m_GameObject.activeInHierarchy)
				{
					c.Stop();
					continue;
				}
				if (c.Ready())
					c.Step();
				if (c.done)
					owner.coroutines.Remove(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void AddInvoke(MonoBehaviour mb, MethodInfo m, float time, float repeatRate)
		{
			Invocation inv = new Invocation();
			inv.target = mb;
			inv.method = m;
			inv.next = Time.time + time;
			inv.rate = repeatRate;
			invokes.Add(inv);
		}

		static void RunInvokes()
		{
			foreach (Invocation inv in invokes.ToArray())
			{
				if (inv.target.isDestroyed)
				{
					invokes.Remove(inv);
					continue;
				}
				if (Time.time < inv.next || !inv.target.m_GameObject.activeInHierarchy)
					continue;
				Send(inv.target, inv.method);
				if (inv.rate > 0f)
					inv.next += inv.rate;
				else
					invokes.Remove(inv);
			}
		}

		internal static void QueueDestroy(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				if (go.destroyQueued)
					return;
				go.destroyQueued = true;
			}
			else if (destroyQueue.Contains(obj))
				return;
			destroyQueue.Add(obj);
		}

		static void ProcessDestroyQueue()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] list = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in list)
					DestroyNow(o);
			}
		}

		// OnDisable then OnDestroy for the whole subtree, then it is gone (equals null).
		internal static void DestroyNow(Object obj)
		{
			if (obj.isDestroyed)
				return;
			needCompact = true;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> tree = new List<GameObject>();
				CollectTree(go, tree);
				foreach (GameObject g in tree)
				{
					if (!g.isAsset && g.activeInHierarchy)
					{
						foreach (Component c in g.components.ToArray())
							Disable(c as MonoBehaviour);
					}
				}
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components.ToArray())
						SendDestroy(c as MonoBehaviour);
				}
				Transform parent = go.transform.m_Parent;
				if (parent != null)
					parent.m_Children.Remove(go.transform);
				foreach (GameObject g in tree)
					MarkDestroyed(g);
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				// Destroying a Transform is silently ignored here, whereas Unity logs an error and
				// keeps it.
				if (comp is Transform)
					return;
				Disable(comp as MonoBehaviour);
				SendDestroy(comp as MonoBehaviour);
				comp.isDestroyed = true;
				if (comp.m_GameObject != null)
					comp.m_GameObject.components.Remove(comp);
				Collider2D col = comp as Collider2D;
				if ((object)col != null)
					Physics2D.ColliderChanged(col);
				return;
			}
			obj.isDestroyed = true;
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.m_Children)
				CollectTree(child.m_GameObject, tree);
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb == null || mb.isDestroyed)
				return;
			if (mb.enableSent)
			{
				mb.enableSent = false;
				Send(mb, Table(mb).onDisable);
			}
			mb.StopAllCoroutines();
		}

		static void SendDestroy(MonoBehaviour mb)
		{
			if (mb == null || mb.isDestroyed || !mb.awoken)
				return;
			Send(mb, Table(mb).onDestroy);
			mb.StopAllCoroutines();
		}

		static void MarkDestroyed(GameObject go)
		{
			go.isDestroyed = true;
			foreach (Component c in go.components)
			{
				c.isDestroyed = true;
				Collider2D col = c as Collider2D;
				if ((object)col != null)
					Physics2D.ColliderChanged(col);
			}
		}

		static void Compact()
		{
			if (!needCompact)
				return;
			needCompact = false;
			objects.RemoveAll(o => o.isDestroyed);
			components.RemoveAll(c => c.isDestroyed);
			behaviours.RemoveAll(b => b.isDestroyed);
			assets.RemoveAll(o => o.isDestroyed);
			Camera.cameras.RemoveAll(c => c.isDestroyed);
		}

		// Scene load: everything whose root is not DontDestroyOnLoad goes now.
		internal static void DestroySceneObjects()
		{
			ProcessDestroyQueue();
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.isDestroyed && go.transform.m_Parent == null && !go.dontDestroyOnLoad)
					DestroyNow(go);
			}
			Compact();
		}

		// Application.Quit: OnApplicationQuit to every live script.
		internal static void SendApplicationQuit()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.isDestroyed && mb.m_GameObject.activeInHierarchy)
					Send(mb, Table(mb).onApplicationQuit);
			}
		}

		internal static IEnumerable<Component> FindLive(Type type)
		{
			foreach (Component c in components.ToArray())
			{
				if (!c.isDestroyed && type.IsInstanceOfType(c) && c.m_GameObject.activeInHierarchy)
					yield return c;
			}
		}

		internal static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in objects)
			{
				if (!go.isDestroyed && go.tag == tag && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		// ---- messages ----

		static Messages Table(MonoBehaviour mb)
		{
			Type type = mb.GetType();
			Messages m;
			lock (messageTables)
			{
				if (messageTables.TryGetValue(type, out m))
					return m;
			}
			m = new Messages();
			m.awake = FindMessage(type, "Awake");
			m.onEnable = FindMessage(type, "OnEnable");
			m.onDisable = FindMessage(type, "OnDisable");
			m.start = FindMessage(type, "Start");
			m.update = FindMessage(type, "Update");
			m.lateUpdate = FindMessage(type, "LateUpdate");
			m.fixedUpdate = FindMessage(type, "FixedUpdate");
			m.onDestroy = FindMessage(type, "OnDestroy");
			m.onApplicationQuit = FindMessage(type, "OnApplicationQuit");
			m.onTriggerEnter2D = FindMessage(type, "OnTriggerEnter2D", typeof(Collider2D));
			m.onTriggerExit2D = FindMessage(type, "OnTriggerExit2D", typeof(Collider2D));
			m.onCollisionEnter2D = FindMessage(type, "OnCollisionEnter2D", typeof(Collision2D));
			m.onCollisionStay2D = FindMessage(type, "OnCollisionStay2D", typeof(Collision2D));
			lock (messageTables)
				messageTables[type] = m;
			return m;
		}

		// The most-derived declaration of the named method (any access); invoking it dispatches virtually.
		internal static MethodInfo FindMessage(Type type, string name, Type argType = null)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (argType == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType))
						return m;
				}
			}
			return null;
		}

		static object Send(MonoBehaviour mb, MethodInfo m)
		{
			if (m == null)
				return null;
			try
			{
				return m.Invoke(mb, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// Collision and trigger messages: every enabled script on the object.
		internal static void SendToObject(GameObject go, string message, object arg)
		{
			if (go == null || go.isDestroyed || go.isAsset || !go.activeInHierarchy)
				return;
			object[] args = new object[] { arg };
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				// Disabled scripts are skipped here, though Unity also sends trigger and collision
				// messages to disabled MonoBehaviours.
				if (mb == null || mb.isDestroyed || !mb.m_Enabled)
					continue;
				Messages t = Table(mb);
				MethodInfo m = message == "OnTriggerEnter2D" ? t.onTriggerEnter2D
					: message == "OnTriggerExit2D" ? t.onTriggerExit2D
					: message == "OnCollisionEnter2D" ? t.onCollisionEnter2D
					: t.onCollisionStay2D;
				if (m == null)
					continue;
				try
				{
					m.Invoke(mb, args);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
			}
		}
	}
}
