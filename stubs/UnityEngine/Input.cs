// Stand-in for UnityEngine.Input: key, mouse and scroll state the host sets; Down/Up edges computed once per frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly object sync = new object();
		// What the host holds now (changed at any time).
		static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
		static readonly bool[] heldButtons = new bool[7];
		static Vector3 heldMouse;
		static float pendingScroll;
		// What this frame sees, and what the last frame saw.
		static HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();
		static HashSet<KeyCode> lastKeys = new HashSet<KeyCode>();
		static bool[] frameButtons = new bool[7];
		static bool[] lastButtons = new bool[7];
		static Vector3 frameMouse;
		static float frameScroll;

		public static bool GetKey(KeyCode key)
		{
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6)
				return GetMouseButton(key - KeyCode.Mouse0);
			lock (sync) return frameKeys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6)
				return GetMouseButtonDown(key - KeyCode.Mouse0);
			lock (sync) return frameKeys.Contains(key) && !lastKeys.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6)
				return GetMouseButtonUp(key - KeyCode.Mouse0);
			lock (sync) return !frameKeys.Contains(key) && lastKeys.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			lock (sync) return button >= 0 && button < 7 && frameButtons[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			lock (sync) return button >= 0 && button < 7 && frameButtons[button] && !lastButtons[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			lock (sync) return button >= 0 && button < 7 && !frameButtons[button] && lastButtons[button];
		}

		public static Vector3 mousePosition
		{
			get { lock (sync) return frameMouse; }
		}

		// Only the scroll wheel axis exists here ("Mouse ScrollWheel", as in Unity's default input settings).
		public static float GetAxis(string axisName)
		{
			lock (sync) return axisName == "Mouse ScrollWheel" ? frameScroll : 0f;
		}

		// ---- host side ----

		public static void SetKey(KeyCode key, bool down)
		{
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6)
			{
				SetMouseButton(key - KeyCode.Mouse0, down);
				return;
			}
			lock (sync)
			{
				if (down)
					heldKeys.Add(key);
				else
					heldKeys.Remove(key);
			}
		}

		public static void SetMouseButton(int button, bool down)
		{
			lock (sync) heldButtons[button] = down;
		}

		public static void SetMousePosition(Vector3 screen)
		{
			lock (sync) heldMouse = screen;
		}

		// A scroll of one frame: the next frame sees it, the one after sees 0 again.
		public static void SetScroll(float delta)
		{
			lock (sync) pendingScroll = delta;
		}

		// Called by EngineLoop at the start of a frame: the frame sees what the host holds now.
		internal static void BeginFrame()
		{
			lock (sync)
			{
				HashSet<KeyCode> k = lastKeys;
				lastKeys = frameKeys;
				frameKeys = k;
				frameKeys.Clear();
				frameKeys.UnionWith(heldKeys);
				bool[] b = lastButtons;
				lastButtons = frameButtons;
				frameButtons = b;
				for (int i = 0; i < 7; i++)
					frameButtons[i] = heldButtons[i];
				frameMouse = heldMouse;
				frameScroll = pendingScroll;
				pendingScroll = 0f;
			}
		}

		internal static void Clear()
		{
			lock (sync)
			{
				heldKeys.Clear();
				frameKeys.Clear();
				lastKeys.Clear();
				for (int i = 0; i < 7; i++)
				{
					heldButtons[i] = false;
					frameButtons[i] = false;
					lastButtons[i] = false;
				}
				heldMouse = Vector3.zero;
				frameMouse = Vector3.zero;
				pendingScroll = 0f;
				frameScroll = 0f;
			}
		}
	}
}
