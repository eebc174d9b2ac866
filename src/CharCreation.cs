/*
 * Drives the character-creation preview with one character per gender, of which only the one
 * matching the gender selector is active. Each button method forwards to that active character,
 * and the getters read its current choices. The male and female previews therefore keep separate
 * selections, and switching gender shows the other one's choices. The name comes straight from the
 * text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharCreation : MonoBehaviour {

	public SpineCharacter	maleChar;
	public SpineCharacter	femaleChar;
	public GenderSelect		genderSelect;
	public InputField		inputName;

	private void Start()
	{
		// Called once before subscribing so the visible character matches the selector's starting
		// gender even if the event never fires.
		OnGenderChange(null, null);
		// Later selector changes toggle the previews through the same handler.
		genderSelect.GenderChanged += OnGenderChange;
	}

	private void OnGenderChange(object sender, System.EventArgs args)
	{
		// Exactly one preview is active afterwards for Male or Female; any other value leaves both
		// previews as they were.
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.gameObject.SetActive(true);
			femaleChar.gameObject.SetActive(false);
			break;

			case Gender.Female:
			maleChar.gameObject.SetActive(false);
			femaleChar.gameObject.SetActive(true);
			break;
		}
	}

	#region Public Interface

	/// <summary>
	/// Each Next and Previous method below forwards only to the active gender's character and does
	/// nothing for a gender outside Male and Female; how far values step and whether they wrap is
	/// left to SpineCharacter.
	/// </summary>
	public void NextFace()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.NextFace();
			break;

			case Gender.Female:
			femaleChar.NextFace();
			break;
		}
	}

	public void PreviousFace()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.PreviousFace();
			break;

			case Gender.Female:
			femaleChar.PreviousFace();
			break;
		}
	}

	public void NextHair()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.NextHair();
			break;

			case Gender.Female:
			femaleChar.NextHair();
			break;
		}
	}

	public void PreviousHair()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.PreviousHair();
			break;

			case Gender.Female:
			femaleChar.PreviousHair();
			break;
		}
	}

	public void NextHairColor()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.NextHairColor();
			break;

			case Gender.Female:
			femaleChar.NextHairColor();
			break;
		}
	}

	public void PreviousHairColor()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.PreviousHairColor();
			break;

			case Gender.Female:
			femaleChar.PreviousHairColor();
			break;
		}
	}

	public void NextFacialHair()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.NextFacialHair();
			break;

			case Gender.Female:
			femaleChar.NextFacialHair();
			break;
		}
	}

	public void PreviousFacialHair()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.PreviousFacialHair();
			break;

			case Gender.Female:
			femaleChar.PreviousFacialHair();
			break;
		}
	}

	public void NextFacialHairColor()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.NextFacialHairColor();
			break;

			case Gender.Female:
			femaleChar.NextFacialHairColor();
			break;
		}
	}

	public void PreviousFacialHairColor()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.PreviousFacialHairColor();
			break;

			case Gender.Female:
			femaleChar.PreviousFacialHairColor();
			break;
		}
	}

	public void NextSkinColor()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.NextSkinColor();
			break;

			case Gender.Female:
			femaleChar.NextSkinColor();
			break;
		}
	}

	public void PreviousSkinColor()
	{
		switch(genderSelect.CurrentGender)
		{
			case Gender.Male:
			maleChar.PreviousSkinColor();
			break;

			case Gender.Female:
			femaleChar.PreviousSkinColor();
			break;
		}
	}
	#endregion

	#region Getters
	/// <summary>
	/// Each getter reads the active character's field, so the value depends on the gender selected
	/// at the moment of reading; for any other gender it falls back to 0, Black or White.
	/// </summary>
	public int SelectedFace
	{
		get
		{
			switch(genderSelect.CurrentGender)
			{
				case Gender.Male:
				return maleChar.selectedFace;

				case Gender.Female:
				return femaleChar.selectedFace;

				default:
				return 0;
			}
		}
	}

	public int SelectedHair
	{
		get { 
			switch(genderSelect.CurrentGender)
			{
				case Gender.Male:
				return maleChar.selectedHair;

				case Gender.Female:
				return femaleChar.selectedHair;

				default:
				return 0;
			}
		}
	}

	/// <summary>
	/// Hair and facial hair colors share SpineCharacter.HairColor, so both color getters use the
	/// same enum and the same Black fallback.
	/// </summary>
	public SpineCharacter.HairColor SelectedHairColor
	{
		get { 
			switch(genderSelect.CurrentGender)			
			{
				case Gender.Male:
				return maleChar.selectedHairColor;

				case Gender.Female:
				return femaleChar.selectedHairColor;

				default:
				return SpineCharacter.HairColor.Black;			
			}
		}
	}

	public int SelectedFacialHair
	{
		get { 
			switch(genderSelect.CurrentGender)	
			{
				case Gender.Male:
				return maleChar.selectedFacialHair;

				case Gender.Female:
				return femaleChar.selectedFacialHair;

				default:
				return 0;			
			}
		}
	}

	public SpineCharacter.HairColor SelectedFacialHairColor
	{
		get { 
			switch(genderSelect.CurrentGender)					
			{
				case Gender.Male:
				return maleChar.selectedFacialHairColor;

				case Gender.Female:
				return femaleChar.selectedFacialHairColor;

				default:
				return SpineCharacter.HairColor.Black;			
			}
		}
	}

	public SpineCharacter.SkinColor SelectedSkinColor
	{
		get { 
			switch(genderSelect.CurrentGender)								
			{
				case Gender.Male:
				return maleChar.selectedSkinColor;

				case Gender.Female:
				return femaleChar.selectedSkinColor;

				default:
				return SpineCharacter.SkinColor.White;			
			}
		}
	}

	/// <summary>
	/// Returned exactly as typed, with no trimming or empty check.
	/// </summary>
	public string CharName
	{
		get { return inputName.text; }
	}
	#endregion
}
