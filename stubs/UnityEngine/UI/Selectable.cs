// Stand-in for UnityEngine.UI.Selectable and ColorBlock: a UI control that can be selected.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// ColorBlock keeps only normal and highlighted colours, unlike Unity's, which also has
	/// pressed, selected and disabled ones.
	/// </summary>
	public struct ColorBlock
	{
		[SerializeField] Color m_NormalColor;
		[SerializeField] Color m_HighlightedColor;

		public Color normalColor
		{
			get { return m_NormalColor; }
			set { m_NormalColor = value; }
		}

		public Color highlightedColor
		{
			get { return m_HighlightedColor; }
			set { m_HighlightedColor = value; }
		}
	}

	public class Selectable : UIBehaviour
	{
		static readonly List<Selectable> s_List = new List<Selectable>();

		[SerializeField] ColorBlock m_Colors = new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f) };
		[SerializeField] bool m_Interactable = true;

		// The enabled selectables.
		public static List<Selectable> allSelectables
		{
			get
			{
				s_List.RemoveAll(s => s == null);
				return s_List;
			}
		}

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		/// <summary>
		/// Unlike Unity, which follows each control's navigation settings, this stub has none and
		/// always picks by transform position.
		/// </summary>
		public Selectable FindSelectableOnUp()
		{
			return FindSelectable(1f);
		}

		public Selectable FindSelectableOnDown()
		{
			return FindSelectable(-1f);
		}

		// The interactable selectable that lies most straight and nearest in the vertical direction dirY.
		Selectable FindSelectable(float dirY)
		{
			Vector3 from = transform.position;
			Selectable best = null;
			float bestScore = 0f;
			foreach (Selectable sel in allSelectables)
			{
				if (sel == this || !sel.interactable)
					continue;
				Vector3 to = sel.transform.position;
				float dx = to.x - from.x;
				float dy = to.y - from.y;
				float dot = dy * dirY;
				if (dot <= 0f)
					continue;
				float score = dot / (dx * dx + dy * dy);
				if (score > bestScore)
				{
					bestScore = score;
					best = sel;
				}
			}
			return best;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_List.Add(this);
		}

		protected override void OnDisable()
		{
			s_List.Remove(this);
			base.OnDisable();
		}
	}
}
