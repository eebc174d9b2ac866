// Scene and prefab building for the host: what Unity's scene and prefab assets would hold, made in code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Build
{
	static readonly List<GameObject> pendingRoots = new List<GameObject>();

	// A scene object: a root is kept inactive until EndScene, so that, as when Unity loads a scene, every serialized
	// field is set before any Awake runs. With a parent it is a child of that object.
	public static GameObject Object(string name, Transform parent, params Type[] components)
	{
		GameObject go = Array.IndexOf(ui(parent, components), typeof(RectTransform)) >= 0 ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		else if (!EngineLoop.PrefabMode)
		{
			go.SetActive(false);
			pendingRoots.Add(go);
		}
		foreach (Type type in components)
		{
			if (type != typeof(RectTransform))
				go.AddComponent(type);
		}
		return go;
	}

	static Type[] ui(Transform parent, Type[] components)
	{
		if (parent is RectTransform && Array.IndexOf(components, typeof(RectTransform)) < 0)
		{
			Type[] all = new Type[components.Length + 1];
			all[0] = typeof(RectTransform);
			components.CopyTo(all, 1);
			return all;
		}
		return components;
	}

	public static T Add<T>(string name, Transform parent) where T : Component
	{
		return Object(name, parent, typeof(T)).GetComponent<T>();
	}

	// Activates the roots built since the last call, in the order they were made (Awake, OnEnable, then Start).
	public static void EndScene()
	{
		GameObject[] roots = pendingRoots.ToArray();
		pendingRoots.Clear();
		foreach (GameObject go in roots)
		{
			if (go)
				go.SetActive(true);
		}
	}

	// A prefab: an asset outside the scene; Instantiate gives live copies.
	public static GameObject Prefab(string name, Action<GameObject> fill, params Type[] components)
	{
		bool was = EngineLoop.PrefabMode;
		EngineLoop.PrefabMode = true;
		try
		{
			GameObject go = Object(name, null, components);
			if (fill != null)
				fill(go);
			return go;
		}
		finally
		{
			EngineLoop.PrefabMode = was;
		}
	}

	public static GameObject Canvas(string name, Transform parent)
	{
		return Object(name, parent, typeof(RectTransform), typeof(Canvas));
	}

	public static Text Text(string name, Transform parent, string text)
	{
		Text t = Add<Text>(name, parent);
		t.text = text;
		return t;
	}

	public static Image Image(string name, Transform parent)
	{
		Image image = Add<Image>(name, parent);
		image.sprite = new Sprite();
		return image;
	}

	// A button: a comment in the scripts names the method it calls.
	public static Button Button(string name, Transform parent, UnityAction onClick)
	{
		Button button = Add<Button>(name, parent);
		Text(name + " Text", button.transform, name);
		if (onClick != null)
			button.onClick.AddListener(onClick);
		return button;
	}

	// The pointer entering the object calls enter, leaving it exit, as the scene's EventTrigger would.
	public static void Hover(Component target, UnityAction enter, UnityAction exit)
	{
		HoverTrigger trigger = target.gameObject.AddComponent<HoverTrigger>();
		trigger.onEnter.AddListener(enter);
		if (exit != null)
			trigger.onExit.AddListener(exit);
	}

	public static InputField InputField(string name, Transform parent)
	{
		return Add<InputField>(name, parent);
	}

	public static EventSystem EventSystem()
	{
		return Add<EventSystem>("EventSystem", null);
	}

	public static Camera Camera(string name, Vector3 position, float size)
	{
		GameObject go = Object(name, null, typeof(Camera));
		go.tag = "MainCamera";
		go.transform.position = position;
		Camera camera = go.GetComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = size;
		return camera;
	}

	public static SpriteRenderer Sprite(string name, Transform parent)
	{
		SpriteRenderer renderer = Add<SpriteRenderer>(name, parent);
		renderer.sprite = new Sprite();
		return renderer;
	}
}
