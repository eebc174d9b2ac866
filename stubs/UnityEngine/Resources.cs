// Stand-in for UnityEngine.Resources: Load reads <dataPath>/Resources/<path>.json or an object the host registered.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly object sync = new object();
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		// Objects the data files name by string (prefabs, sprites) and that Load may return by that name.
		public static void Register(string name, Object obj)
		{
			lock (sync)
				registered[name] = obj;
		}

		internal static Object Registered(string name)
		{
			lock (sync)
			{
				Object o;
				return registered.TryGetValue(name, out o) && o ? o : null;
			}
		}

		// As in Unity, loading the same asset again gives the same object.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object reg = Registered(path);
			if (reg != null && systemTypeInstance.IsInstanceOfType(reg))
				return reg;
			string file = Path.GetFullPath(Path.Combine(Application.dataPath, "Resources", path + ".json"));
			string key = file + "|" + systemTypeInstance.FullName;
			lock (sync)
			{
				Object o;
				if (loaded.TryGetValue(key, out o) && o)
					return o;
			}
			if (!File.Exists(file))
				return null;
			Object result;
			try
			{
				result = JsonAssetReader.Read(File.ReadAllText(file), systemTypeInstance);
			}
			catch (Exception e)
			{
				Debug.LogError("Resources.Load(\"" + path + "\"): " + e.Message);
				return null;
			}
			if (result != null)
			{
				result.name = Path.GetFileName(path);
				lock (sync)
					loaded[key] = result;
			}
			return result;
		}

		internal static void Clear()
		{
			lock (sync)
			{
				registered.Clear();
				loaded.Clear();
			}
		}
	}
}
