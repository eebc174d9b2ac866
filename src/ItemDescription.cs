/*
 * Shows a tooltip panel for an item once the pointer has rested over a UI object whose
 * ItemDescriptionCaller holds an item. LateUpdate watches pointer movement. Moving past the
 * threshold restarts the wait and fades out a visible panel. Staying still past the wait raycasts
 * the UI under the pointer and passes the first item found to SetItem. SetItem fills the texts
 * through LanguageManager, shows or hides the class, ID and power rows, places the panel at the
 * pointer plus offset, and fades it in through the Animator on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemDescription : MonoBehaviour
{
	public Image icon;
	public Text itemName;
	public Text itemClass;
	public Text power;
    public Text powerType;
	public Text description;
	public Text itemID;
	public RectTransform powerPanel;

	[Tooltip("Distance from the mouse position to show the item description.")]
	public Vector2 offset; // Distance from the mouse position

	[Tooltip("Maximum distance from last mouse posiion registered to determine if it is stopped.")]
	public float mouseStoppedThreshold; // Maximum distance from last mouse posiion registered to determine if it is stopped
	[Tooltip("How much time the mouse should keep inside the threshold to be declared stopped.")]
	public float timeToCheckStopped; // How much time should the mouse keep inside the threshold to be declared stopped

	Animator anim;
	UnityEngine.EventSystems.PointerEventData pe;
	System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult> hits;
	Vector3 mousePosition;
	/// <summary>
	/// Time.time deadline after which a still pointer may open the panel; pushed forward on every
	/// move.
	/// </summary>
	float timer = 0;
	bool showing = false;

	void Start()
	{
		anim = GetComponent<Animator>();
		showing = false;
		pe = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
		hits = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
	}

	void LateUpdate()
	{
		// The distance is measured from the last recorded position, not from the previous frame,
		// so slow drift adds up until it crosses the threshold and counts as a move.
		float distance = Vector3.Distance(Input.mousePosition, mousePosition);
		if (distance < mouseStoppedThreshold)
		{
			if (!showing && Time.time > timer)
			{
				pe.position = Input.mousePosition;
				// With no matching hit, this raycast repeats every frame until the pointer moves.
				UnityEngine.EventSystems.EventSystem.current.RaycastAll(pe, hits);
				for (int i = 0; i < hits.Count; i++)
				{
					ItemDescriptionCaller idc = hits[i].gameObject.GetComponent<ItemDescriptionCaller>();
					if (idc && idc.item)
					{
						SetItem(idc.item);
						return;
					}
				}
			}
		}
		else
		{
			mousePosition = Input.mousePosition;

			// For example, with timeToCheckStopped 0.5 and a move at Time.time 10, the panel can
			// open at 10.5 if the pointer stays within the threshold.
			timer = Time.time + timeToCheckStopped;
			if (showing)
			{
				showing = false;
				FadeOut();
			}
		}
	}

	public void FadeIn()
	{
		anim.Play("FadeIn");
	}

	public void FadeOut()
	{
		anim.Play("FadeOut");
	}

	public void SetItem(Item item)
	{
		icon.sprite = item.inventoryIcon;
		itemName.text = LanguageManager.Instance.GetItemName(item);
		description.text = LanguageManager.Instance.GetItemDescription(item);
		itemClass.text = LanguageManager.Instance.GetItemClass(item);
		// The class row is hidden when the localized class is empty.
		if (string.IsNullOrEmpty(itemClass.text))
			itemClass.gameObject.SetActive(false);
		else
			itemClass.gameObject.SetActive(true);

		if (GameManager.Instance.AdminMode)
		{
			itemID.text = "ID: " + item.id;
			itemID.gameObject.SetActive(true);
		}
		else
		{
			itemID.gameObject.SetActive(false);
		}

		if (item is Weapon)
		{
			powerPanel.gameObject.SetActive(true);
			// For example, minDamage 3 and maxDamage 7 show as "3 - 7".
			power.text = (item as Weapon).minDamage.ToString() + " - " + (item as Weapon).maxDamage.ToString();
			powerType.text = LanguageManager.Instance.GetLanguageString("Damage");
		}
		else if (item is Armor)
		{
			powerPanel.gameObject.SetActive(true);
			power.text = (item as Armor).defense.ToString();
			powerType.text = LanguageManager.Instance.GetLanguageString("Defense");
		}
		else if (item is ToolItem)
		{
			powerPanel.gameObject.SetActive(true);
			power.text = (item as ToolItem).strength.ToString();
			powerType.text = LanguageManager.Instance.GetLanguageString("Power");
		}
		else
		{
			powerPanel.gameObject.SetActive(false);
			power.text = string.Empty;
			powerType.text = string.Empty;
		}

		// Anchors the movement check at the point where the panel opened, so leaving the threshold
		// from here fades it out.
		mousePosition = Input.mousePosition;
		transform.position = mousePosition + (Vector3)offset;
		showing = true;
		FadeIn();
	}
}
