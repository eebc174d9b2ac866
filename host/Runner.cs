// Runs the game as Unity's player would: starts a scene, runs frames, and plays the input lines a user types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Runner
{
	public static TextWriter Out = Console.Out;

	// A fresh engine with the data folder (the one that holds Resources/) and the scene builders, then the scene.
	public static void Start(string dataPath, string scene)
	{
		EngineLoop.Reset();
		Application.SetDataPath(dataPath);
		Scenes.Register();
		SceneManager.LoadScene(scene);
		Frames(1);
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
			EngineLoop.Frame();
	}

	// Plays every line, then quits the way closing the window would.
	public static void Run(TextReader input)
	{
		string line;
		while ((line = input.ReadLine()) != null)
		{
			if (!Execute(line) || EngineLoop.QuitRequested)
				break;
		}
		if (!EngineLoop.QuitRequested)
			Application.Quit();
	}

	// One input line: key K N, down K, up K, mouse X Y, wheel D, click NAME, hover NAME, scroll NAME D, drag NAME DX DY,
	// type NAME TEXT, frames N, screen, close, quit. False on quit.
	public static bool Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		string[] all = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
			return true;
		switch (words[0])
		{
		case "key":
			Hold((KeyCode)Enum.Parse(typeof(KeyCode), words[1]), words.Length > 2 ? int.Parse(words[2]) : 1);
			break;
		case "down":
		case "up":
			Set((KeyCode)Enum.Parse(typeof(KeyCode), words[1]), words[0] == "down");
			Frames(1);
			break;
		case "mouse":
			Hover(null);
			Vector3 world = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f);
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(world));
			Frames(1);
			break;
		case "wheel":
			Wheel(int.Parse(words[1]));
			break;
		case "hover":
			PointAt(all, 0);
			Frames(1);
			break;
		case "scroll":
			if (PointAt(all, 1) != null)
				Wheel(int.Parse(all[all.Length - 1]));
			break;
		case "drag":
			GameObject dragged = PointAt(all, 2);
			if (dragged != null)
				Drag(dragged, new Vector2(float.Parse(all[all.Length - 2]), float.Parse(all[all.Length - 1])));
			break;
		case "click":
			// a Button or any other object that takes clicks (item slots), with the pointer over it
			Component found = Find<Component>(words[1]);
			IPointerClickHandler clicked = found != null ? found.GetComponent<IPointerClickHandler>() : null;
			PointerEventData click = new PointerEventData(EventSystem.current);
			if (words.Length > 2 && words[2] == "right")
				click.button = PointerEventData.InputButton.Right;
			if (clicked == null)
				Out.WriteLine("no button " + words[1]);
			else
			{
				Hover(found.gameObject);
				clicked.OnPointerClick(click);
			}
			Frames(1);
			break;
		case "type":
			InputField field = Find<InputField>(words[1]);
			if (field == null)
				Out.WriteLine("no input field " + words[1]);
			else
				field.text = words.Length > 2 ? words[2] : "";
			Frames(1);
			break;
		case "frames":
			Frames(int.Parse(words[1]));
			break;
		case "screen":
			Screen();
			break;
		case "close":
			Application.Quit();
			Frames(1);
			break;
		case "quit":
			return false;
		default:
			Out.WriteLine("unknown command: " + words[0]);
			break;
		}
		return true;
	}

	static void Hold(KeyCode key, int frames)
	{
		Set(key, true);
		Frames(frames);
		Set(key, false);
		Frames(1);
	}

	static void Set(KeyCode key, bool down)
	{
		if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6)
			Input.SetMouseButton(key - KeyCode.Mouse0, down);
		else
			Input.SetKey(key, down);
	}

	// The pointer on the UI object named by the words after the command, less the numbers at the end (a name may hold
	// spaces); null, the pointer staying where it was, if there is none.
	static GameObject PointAt(string[] words, int numbers)
	{
		string name = string.Join(" ", words, 1, words.Length - 1 - numbers);
		Component found = Find<Component>(name);
		if (found == null)
		{
			Out.WriteLine("no object " + name);
			return null;
		}
		Hover(found.gameObject);
		return found.gameObject;
	}

	// The pointer leaves the UI object it was over and enters this one (null: the world), on the object's screen point;
	// nothing is laid out, so where that is the pointer's point already it enters a few pixels off.
	static void Hover(GameObject over)
	{
		EventSystem events = EventSystem.current;
		PointerEventData data = new PointerEventData(events);
		if (events.pointerOver != null && events.pointerOver != over)
			Send<IPointerExitHandler>(events.pointerOver, h => h.OnPointerExit(data));
		if (over != null && events.pointerOver != over)
		{
			Vector3 point = over.transform.position;
			Input.SetMousePosition(Vector3.Distance(point, Input.mousePosition) < 4f ? point + new Vector3(4f, 0f, 0f) : point);
			Send<IPointerEnterHandler>(over, h => h.OnPointerEnter(data));
		}
		events.pointerOver = over;
	}

	// The wheel turned that many notches (up is positive), one a frame; a UI object under the pointer is scrolled.
	static void Wheel(int notches)
	{
		for (int i = 0; i < Math.Abs(notches); i++)
		{
			Input.SetScroll(Math.Sign(notches));
			PointerEventData data = new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0f, Math.Sign(notches)) };
			if (EventSystem.current.IsPointerOverGameObject())
				Send<IScrollHandler>(EventSystem.current.pointerOver, h => h.OnScroll(data));
			Frames(1);
		}
	}

	static void Drag(GameObject go, Vector2 delta)
	{
		PointerEventData data = new PointerEventData(EventSystem.current) { delta = delta };
		Send<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
		Send<IDragHandler>(go, h => h.OnDrag(data));
		Frames(1);
		Send<IEndDragHandler>(go, h => h.OnEndDrag(data));
		Frames(1);
	}

	static void Send<T>(GameObject go, Action<T> call)
	{
		foreach (T handler in go.GetComponents<T>())
			call(handler);
	}

	// The shown component of that type on the object of that name, or null; NAME#N: the Nth shown object of that name
	// (from 1), in the order the windows lay out their children.
	public static T Find<T>(string name) where T : Component
	{
		int hash = name.LastIndexOf('#'), nth;
		if (hash <= 0 || !int.TryParse(name.Substring(hash + 1), out nth))
			nth = 1;
		else
			name = name.Substring(0, hash);
		return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().Where(c => c.gameObject.name == name && Shown(c))
			.GroupBy(c => c.gameObject).Select(g => g.First()).OrderBy(c => Place(c.transform), StringComparer.Ordinal).ElementAtOrDefault(nth - 1);
	}

	// The object's place in the hierarchy: its sibling indices from its root down
	static string Place(Transform t)
	{
		string place = "";
		for (; t.parent != null; t = t.parent)
		{
			int index = 0;
			while (t.parent.GetChild(index) != t)
				index++;
			place = index.ToString("D4") + "/" + place;
		}
		return place;
	}

	// The states in which the animation of a prefab the host builds hides its object, and after how many seconds: the
	// item description's and the bubbles' hides, the damage number's fade
	static readonly Dictionary<string, float> Hiding = new Dictionary<string, float>
	{
		{ "FadeOut", 0f }, { "SpeechBubbleHide", 0f }, { "Player", 1f }, { "Enemy", 1f }
	};

	// Active, no disabled canvas above it and no animator in its hide state; a UI object (RectTransform) also needs a
	// canvas above it: one parked at the scene root is not shown.
	static bool Shown(Component c)
	{
		if (!c.gameObject.activeInHierarchy)
			return false;
		bool canvas = false;
		for (Transform t = c.transform; t != null; t = t.parent)
		{
			Canvas found = t.GetComponent<Canvas>();
			if (found != null && !found.enabled)
				return false;
			Animator animator = t.GetComponent<Animator>();
			float after;
			if (animator != null && animator.state != null && Hiding.TryGetValue(animator.state, out after) && Time.time >= animator.stateTime + after)
				return false;
			canvas |= found != null;
		}
		return canvas || !(c.transform is RectTransform);
	}

	// What the renderer would show: the texts and input fields under an enabled canvas, and the player's place.
	static void Screen()
	{
		foreach (Text text in UnityEngine.Object.FindObjectsOfType(typeof(Text)).Cast<Text>())
		{
			if (Shown(text) && !string.IsNullOrEmpty(text.text))
				Out.WriteLine(text.gameObject.name + ": " + text.text);
		}
		foreach (InputField field in UnityEngine.Object.FindObjectsOfType(typeof(InputField)).Cast<InputField>())
		{
			if (Shown(field))
				Out.WriteLine(field.gameObject.name + ": [" + field.text + "]");
		}
		if (GameManager.Instance != null && GameManager.Instance.player != null)
			Out.WriteLine("player: " + GameManager.Instance.player.transform.position);
	}
}
