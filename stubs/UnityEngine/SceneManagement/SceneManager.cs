// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes are builders the host registers by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Scenes are builders registered by name. Loads wait in a queue until EngineLoop's
	/// end-of-frame ProcessPending, which destroys the scene objects and then runs the builder; for
	/// an unregistered name it only logs an error.
	/// </summary>
	public static class SceneManager
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<AsyncOperation> pending = new List<AsyncOperation>();

		public static void RegisterScene(string name, Action build)
		{
			builders[name] = build;
		}

		public static void LoadScene(string sceneName)
		{
			AsyncOperation op = new AsyncOperation();
			op.sceneName = sceneName;
			op.startFrame = -1;
			pending.Add(op);
		}

		// Loads once allowSceneActivation is true, not before the next frame.
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			AsyncOperation op = new AsyncOperation();
			op.sceneName = sceneName;
			op.startFrame = Time.frameCount;
			pending.Add(op);
			return op;
		}

		// Called by EngineLoop at the end of a frame.
		internal static void ProcessPending()
		{
			while (pending.Count > 0)
			{
				AsyncOperation op = pending[0];
				if (!op.allowSceneActivation || Time.frameCount <= op.startFrame)
					return;
				pending.RemoveAt(0);
				Action build;
				if (!builders.TryGetValue(op.sceneName, out build))
				{
					Debug.LogError("Scene '" + op.sceneName + "' couldn't be loaded because it has not been registered.");
					op.isDone = true;
					continue;
				}
				EngineLoop.DestroySceneObjects();
				try
				{
					build();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				op.isDone = true;
			}
		}

		internal static void Clear()
		{
			pending.Clear();
		}
	}
}
