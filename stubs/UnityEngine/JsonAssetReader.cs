// Part of the Unity stand-in's Resources.Load: fills a new object from a JSON data file by Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	static class JsonAssetReader
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static Object Read(string json, Type type)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				object o = Convert(doc.RootElement, type);
				return o as Object;
			}
		}

		static object NewInstance(JsonElement e, Type type)
		{
			JsonElement t;
			// "$type" picks a subclass by its full or short name; Unity's default serializer keeps
			// the field's declared type.
			if (e.TryGetProperty("$type", out t) && t.ValueKind == JsonValueKind.String)
			{
				Type sub = FindType(t.GetString());
				if (sub == null || !type.IsAssignableFrom(sub))
					throw new FormatException("\"$type\": \"" + t.GetString() + "\" is not a " + type.Name);
				type = sub;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				return ScriptableObject.CreateInstance(type);
			if (typeof(Object).IsAssignableFrom(type))
				throw new FormatException("cannot read a " + type.Name + " from a data file");
			// Unity's serializer needs no parameterless constructor
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}

		static Type FindType(string name)
		{
			lock (types)
			{
				Type found;
				if (types.TryGetValue(name, out found))
					return found;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					found = a.GetType(name);
					if (found == null)
					{
						foreach (Type t in a.GetTypes())
						{
							if (t.Name == name)
							{
								found = t;
								break;
							}
						}
					}
					if (found != null)
						break;
				}
				types[name] = found;
				return found;
			}
		}

		static void Fill(object target, JsonElement e)
		{
			for (Type t = target.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && t.Assembly != typeof(Object).Assembly)
						continue;
					JsonElement v;
					if (Property(e, f.Name, out v))
						f.SetValue(target, Convert(v, f.FieldType));
				}
			}
			ISerializationCallbackReceiver receiver = target as ISerializationCallbackReceiver;
			if (receiver != null)
				receiver.OnAfterDeserialize();
		}

		/// <summary>
		/// Falls back to a match that ignores case, so a key "Speed" fills a field speed; Unity's
		/// serializer needs the exact name.
		/// </summary>
		static bool Property(JsonElement e, string name, out JsonElement value)
		{
			if (e.TryGetProperty(name, out value))
				return true;
			foreach (JsonProperty p in e.EnumerateObject())
			{
				if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					value = p.Value;
					return true;
				}
			}
			return false;
		}

		static object Convert(JsonElement e, Type type)
		{
			if (e.ValueKind == JsonValueKind.Null || e.ValueKind == JsonValueKind.Undefined)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(string))
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (type.IsEnum)
			{
				if (e.ValueKind == JsonValueKind.Number)
					return Enum.ToObject(type, e.GetInt64());
				return Enum.Parse(type, e.GetString(), true);
			}
			if (type == typeof(bool))
			{
				if (e.ValueKind == JsonValueKind.Number)
					return e.GetDouble() != 0.0;
				if (e.ValueKind == JsonValueKind.String)
					return bool.Parse(e.GetString());
				return e.GetBoolean();
			}
			if (type == typeof(char))
			{
				string s = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
				return s.Length > 0 ? s[0] : '\0';
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				double d = e.ValueKind == JsonValueKind.String
					? double.Parse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture)
					: e.GetDouble();
				if (type != typeof(float) && type != typeof(double) && type != typeof(decimal))
					d = Math.Round(d);
				return System.Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
			}
			if (type == typeof(LayerMask))
			{
				LayerMask mask = new LayerMask();
				JsonElement v;
				if (e.ValueKind == JsonValueKind.Number)
					mask.value = e.GetInt32();
				else if (e.ValueKind == JsonValueKind.Object && Property(e, "value", out v))
					mask.value = v.GetInt32();
				return mask;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				// A string names an object registered with Resources, where Unity's own files
				// point to assets by id; a missing or wrong-typed one logs a warning and gives
				// null.
				if (e.ValueKind == JsonValueKind.String)
				{
					Object o = Resources.Registered(e.GetString());
					if (o == null || !type.IsInstanceOfType(o))
					{
						Debug.LogWarning("Resources: no " + type.Name + " registered as \"" + e.GetString() + "\"");
						return null;
					}
					return o;
				}
				Object made = (Object)NewInstance(e, type);
				Fill(made, e);
				return made;
			}
			if (type.IsArray)
			{
				Type element = type.GetElementType();
				Array array = Array.CreateInstance(element, e.GetArrayLength());
				int i = 0;
				foreach (JsonElement item in e.EnumerateArray())
					array.SetValue(Convert(item, element), i++);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(Convert(item, element));
				return list;
			}
			if (type.IsValueType)
			{
				object box = Activator.CreateInstance(type);
				Fill(box, e);
				return box;
			}
			object obj = NewInstance(e, type);
			Fill(obj, e);
			return obj;
		}
	}
}
