// Stand-in for cInput (the cInput 2 input manager): an action map over UnityEngine.Input.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
	enum Source { None, Key, WheelUp, WheelDown }

	struct InputKey
	{
		public Source source;
		public KeyCode key;
		public string name;
	}

	class Action
	{
		public InputKey primary;
		public InputKey secondary;
		public InputKey primaryModifier;
	}

	class Axis
	{
		public string negative;
		public string positive;
		public float value;
		public float lastTime = float.NaN;
	}

	static readonly List<string> actionNames = new List<string>();
	static readonly Dictionary<string, Action> actions = new Dictionary<string, Action>();
	static readonly List<string> axisNames = new List<string>();
	static readonly Dictionary<string, Axis> axes = new Dictionary<string, Axis>();
	static readonly List<KeyCode> modifiers = new List<KeyCode>();

	public static float gravity = 3f;
	public static float sensitivity = 3f;
	public static float deadzone = 0.001f;

	// Starts with an empty map.
	public static void Init()
	{
		actionNames.Clear();
		actions.Clear();
		axisNames.Clear();
		axes.Clear();
		modifiers.Clear();
	}

	public static void AddModifier(KeyCode modifierKey)
	{
		if (!modifiers.Contains(modifierKey))
			modifiers.Add(modifierKey);
	}

	public static int SetKey(string action, string primary)
	{
		return SetKey(action, primary, null, null);
	}

	public static int SetKey(string action, string primary, string secondary)
	{
		return SetKey(action, primary, secondary, null);
	}

	public static int SetKey(string action, string primary, string secondary, string primaryModifier)
	{
		Action a = new Action();
		a.primary = Parse(primary);
		a.secondary = Parse(secondary);
		a.primaryModifier = Parse(primaryModifier);
		if (a.primaryModifier.source != Source.Key || !modifiers.Contains(a.primaryModifier.key))
			a.primaryModifier = new InputKey();
		if (!actions.ContainsKey(action))
			actionNames.Add(action);
		actions[action] = a;
		return actionNames.IndexOf(action);
	}

	public static int SetAxis(string description, string negativeInput, string positiveInput)
	{
		Axis axis = new Axis();
		axis.negative = negativeInput;
		axis.positive = positiveInput;
		if (!axes.ContainsKey(description))
			axisNames.Add(description);
		axes[description] = axis;
		return axisNames.IndexOf(description);
	}

	public static bool GetKey(string action)
	{
		Action a;
		if (!actions.TryGetValue(action, out a)) return false;
		return (ModifierHeld(a.primaryModifier) && Held(a.primary)) || Held(a.secondary);
	}

	public static bool GetKeyDown(string action)
	{
		Action a;
		if (!actions.TryGetValue(action, out a)) return false;
		return (ModifierHeld(a.primaryModifier) && Down(a.primary)) || Down(a.secondary);
	}

	public static bool GetKeyUp(string action)
	{
		Action a;
		if (!actions.TryGetValue(action, out a)) return false;
		return (ModifierHeld(a.primaryModifier) && Up(a.primary)) || Up(a.secondary);
	}

	public static float GetAxis(string description)
	{
		Axis axis;
		if (!axes.TryGetValue(description, out axis)) return 0f;

		// advance once per frame, by the game time since the last reading (keys taken as held as now)
		float now = Time.time;
		if (!(axis.lastTime == now))
		{
			float elapsed = now > axis.lastTime ? now - axis.lastTime : Time.deltaTime;
			axis.lastTime = now;
			float target = 0f;
			if (GetKey(axis.positive)) target += 1f;
			if (GetKey(axis.negative)) target -= 1f;
			float step = (target == 0f ? gravity : sensitivity) * elapsed;
			if (axis.value < target)
				axis.value = Mathf.Min(axis.value + step, target);
			else if (axis.value > target)
				axis.value = Mathf.Max(axis.value - step, target);
		}
		return Mathf.Abs(axis.value) < deadzone ? 0f : axis.value;
	}

	// The name of the action's primary key ("" when the action or key is unknown).
	public static string GetText(string action)
	{
		Action a;
		if (!actions.TryGetValue(action, out a) || a.primary.name == null) return "";
		return a.primary.name;
	}

	static InputKey Parse(string name)
	{
		InputKey k = new InputKey();
		k.name = name;
		if (string.IsNullOrEmpty(name))
		{
			k.name = null;
			k.source = Source.None;
		}
		else if (name == "Mouse Wheel Up")
			k.source = Source.WheelUp;
		else if (name == "Mouse Wheel Down")
			k.source = Source.WheelDown;
		else
		{
			KeyCode code;
			if (!Enum.TryParse(name, false, out code))
				throw new ArgumentException("cInput: unknown key name '" + name + "'");
			k.source = Source.Key;
			k.key = code;
		}
		return k;
	}

	// No modifier asked counts as held.
	static bool ModifierHeld(InputKey k)
	{
		return k.source == Source.None || Held(k);
	}

	static bool Held(InputKey k)
	{
		switch (k.source)
		{
			case Source.Key: return Input.GetKey(k.key);
			case Source.WheelUp: return Input.GetAxis("Mouse ScrollWheel") > 0f;
			case Source.WheelDown: return Input.GetAxis("Mouse ScrollWheel") < 0f;
		}
		return false;
	}

	static bool Down(InputKey k)
	{
		switch (k.source)
		{
			case Source.Key: return Input.GetKeyDown(k.key);
			// a wheel step lasts one frame: it is its own press
			case Source.WheelUp:
			case Source.WheelDown: return Held(k);
		}
		return false;
	}

	static bool Up(InputKey k)
	{
		return k.source == Source.Key && Input.GetKeyUp(k.key);
	}
}
