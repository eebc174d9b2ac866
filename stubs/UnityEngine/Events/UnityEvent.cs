// Stand-in for UnityEngine.Events.UnityAction, UnityEventBase and UnityEvent: listeners called by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[System.Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] protected List<UnityAction> m_Calls = new List<UnityAction>();

		public void RemoveAllListeners()
		{
			m_Calls.Clear();
		}
	}

	[System.Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			m_Calls.Add(call);
		}

		// A listener may change the list while it runs: the calls are those listening when Invoke starts.
		public void Invoke()
		{
			foreach (UnityAction call in m_Calls.ToArray())
				call();
		}
	}
}
