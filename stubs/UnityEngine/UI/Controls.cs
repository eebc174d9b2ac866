// Stand-in for UnityEngine.UI.Button, InputField and Scrollbar: they keep their state; the host clicks buttons.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler
	{
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		// A click does nothing on a hidden, disabled or non-interactable button.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (gameObject.activeInHierarchy && enabled && interactable)
				m_OnClick.Invoke();
		}
	}

	public class InputField : Selectable, IPointerClickHandler
	{
		[SerializeField] string m_Text = string.Empty;
		[SerializeField] UnityEvent m_OnValueChanged = new UnityEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				string was = m_Text;
				m_Text = value ?? string.Empty;
				if (m_Text != was)
					m_OnValueChanged.Invoke();
			}
		}

		// Called when the text changes (Unity's also hands on the text)
		public UnityEvent onValueChanged
		{
			get { return m_OnValueChanged; }
		}

		// Clicking focuses the field: it becomes the selected object.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (gameObject.activeInHierarchy && enabled && interactable)
				Select();
		}
	}

	public class Scrollbar : Selectable
	{
		[SerializeField] float m_Value;

		public float value
		{
			get { return m_Value; }
			set { m_Value = Mathf.Clamp01(value); }
		}
	}
}
