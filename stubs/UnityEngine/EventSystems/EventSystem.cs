// Stand-in for UnityEngine.EventSystems.UIBehaviour and EventSystem: selection, and a UI raycast at the hovered object.
using System.Collections.Generic;
using System.Linq;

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

		// Host side: the UI object under the pointer, null while the pointer is on the world.
		public GameObject pointerOver { get; set; }

		public bool IsPointerOverGameObject()
		{
			return pointerOver != null && pointerOver.activeInHierarchy;
		}

		// Topmost first: the children drawn over the object, then the object.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			if (IsPointerOverGameObject())
				raycastResults.AddRange(pointerOver.GetComponentsInChildren<Transform>().Reverse().Select(t => new RaycastResult { gameObject = t.gameObject }));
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
