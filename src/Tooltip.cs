using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
	public GameObject	panel;	// Shown while there is a tooltip
	public Text			text;

	static Tooltip instance;

	void Awake()
	{
		instance = this;
		panel.SetActive(false);
	}

	// Shows the text of the lang code, hides the tooltip if there is none
	public void SetTooltip(string langCode)
	{
		if(string.IsNullOrEmpty(langCode))
		{
			panel.SetActive(false);
			return;
		}

		text.text = LanguageManager.Instance.GetLanguageString(langCode);
		panel.SetActive(true);
	}

	public static Tooltip Instance
	{
		get { return instance; }
	}
}
