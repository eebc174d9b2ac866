// Stand-in for UnityEngine.EventSystems.UIBehaviour and EventSystem: the event system keeps which object is selected;
// headless there is no pointer over the UI and a UI raycast finds nothing. The host delivers clicks itself.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}
	}

	public class EventSystem : UIBehaviour
	{
		// The enabled event systems, the last enabled one is current.
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		GameObject m_CurrentSelected;

		public static EventSystem current
		{
			get
			{
				for (int i = s_Systems.Count - 1; i >= 0; i--)
				{
					if (s_Systems[i] != null)
						return s_Systems[i];
				}
				return null;
			}
			set
			{
				s_Systems.Remove(value);
				s_Systems.Add(value);
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			m_CurrentSelected = selected;
		}

		public bool IsPointerOverGameObject()
		{
			return false;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			current = this;
		}

		protected override void OnDisable()
		{
			s_Systems.Remove(this);
			base.OnDisable();
		}
	}
}
