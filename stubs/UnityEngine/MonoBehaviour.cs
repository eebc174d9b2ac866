// Stand-in for UnityEngine.MonoBehaviour: the base of the game's scripts, with coroutines and InvokeRepeating.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Coroutines and repeating invokes are handed to EngineLoop to run; each coroutine is also
	/// listed here for the Stop calls, and its first step runs at once.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool enableSent;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				return null;
			if (isDestroyed || m_GameObject == null || m_GameObject.isAsset || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			coroutines.Add(c);
			EngineLoop.AddCoroutine(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			for (int i = coroutines.Count - 1; i >= 0; i--)
			{
				if (coroutines[i].routine == routine)
				{
					coroutines[i].Stop();
					coroutines.RemoveAt(i);
				}
			}
		}

		public void StopAllCoroutines()
		{
			for (int i = 0; i < coroutines.Count; i++)
				coroutines[i].Stop();
			coroutines.Clear();
		}

		// Calls the named method (private ones too) after time seconds, then every repeatRate seconds.
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			MethodInfo m = EngineLoop.FindMessage(GetType(), methodName);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			EngineLoop.AddInvoke(this, m, time, repeatRate);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
