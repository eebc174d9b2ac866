// The Menu scene, built in code (Unity's scene asset was never in the repository): title, the first menu, the save
// list, character creation and options, each button wired to the method its comment names.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only Build is public; each helper makes one part of the canvas and returns it to be stored on
/// MainMenuManager.
/// </summary>
public static class MenuScene
{
	public static void Build()
	{
		// Basics runs Assets.Register and builds the camera, input and audio; Creatures.Register
		// comes next, before Preview reads the creature tables through Creatures.Appearance.
		Common.Basics(false, new Vector3(0f, 0f, -10f));
		Creatures.Register();
		Transform canvas = global::Build.Canvas("Canvas", null).transform;
		MainMenuManager manager = global::Build.Add<MainMenuManager>("MainMenuManager", null);

		Title title = global::Build.Add<Title>("Title", canvas);
		title.text = global::Build.Text("TitleText", title.transform, "");
		// The Animator is added bare, with no controller set here, as are all the Animators in
		// this scene.
		title.anim = title.gameObject.AddComponent<Animator>();
		manager.title = title;

		MainMenuBack back = global::Build.Add<MainMenuBack>("Back", canvas);
		back.anim = back.gameObject.AddComponent<Animator>();
		global::Build.Button("BACK", back.transform, back.Back);
		manager.back = back;

		// The first menu: its buttons come in one after the other
		MenuOption menuOption = global::Build.Add<MenuOption>("MenuOption", canvas);
		// menus starts empty; each MenuButton call appends one Animator, so the order of the calls
		// below is the order of the list.
		menuOption.menus = new System.Collections.Generic.List<Animator>();
		menuOption.delayIn = 0.1f;
		menuOption.delayOut = 0.05f;
		menuOption.introOnStart = true;
		menuOption.startDelay = 0.5f;
		// Marketing sits on the MenuOption object and supplies the actions for the three link
		// buttons.
		Marketing marketing = menuOption.gameObject.AddComponent<Marketing>();
		MenuButton(menuOption, "SinglePlayer", "Single Player", manager.ShowSinglePlayerSaves);
		MenuButton(menuOption, "Options", "Options", manager.ShowOptions);
		// A null langCode gives these three buttons no LanguageText label.
		MenuButton(menuOption, "Crowdfunding", null, marketing.OpenCrowFunding);
		MenuButton(menuOption, "Facebook", null, marketing.OpenFacebook);
		MenuButton(menuOption, "Twitter", null, marketing.OpenTwitter);
		MenuButton(menuOption, "Quit", "Quit", manager.Quit);
		manager.menuOption = menuOption;

		// Only the single-player list is built with the NewSave button.
		manager.singlePlayerSaveList = SaveList("SinglePlayerSaves", canvas, true);
		manager.multiplayerSaveList = SaveList("MultiplayerSaves", canvas, false);
		manager.charCreation = CharCreation(canvas, manager);
		manager.charCreationAnim = manager.charCreation.gameObject.AddComponent<Animator>();
		manager.options = Options(canvas);
		global::Build.EndScene();
	}

	static void MenuButton(MenuOption menu, string name, string langCode, UnityEngine.Events.UnityAction onClick)
	{
		// Build.Button registers the menu action first, so on a click the action runs before
		// ClickPlay, which is added after it.
		Button button = global::Build.Button(name, menu.transform, onClick);
		if (langCode != null)
			Common.LangText(name + "Label", button.transform, langCode);
		// Here NewSave is used only for its ClickPlay and MouseOver sounds.
		NewSave sounds = button.gameObject.AddComponent<NewSave>();
		button.onClick.AddListener(sounds.ClickPlay);
		global::Build.Hover(button, sounds.MouseOver, null);
		// Each button gets its own Animator, which becomes the button's entry in menus.
		menu.menus.Add(button.gameObject.AddComponent<Animator>());
	}

	// The list of saves; each entry is a Button with a Text. The single-player one has the new save button.
	static SaveList SaveList(string name, Transform canvas, bool newSave)
	{
		SaveList list = global::Build.Add<SaveList>(name, canvas);
		list.anim = list.gameObject.AddComponent<Animator>();
		list.container = global::Build.Object("Container", list.transform).transform;
		// Each save entry is a Button whose setup delegate adds a Text child called Name.
		list.savePrefab = global::Build.Prefab("Save", save => global::Build.Text("Name", save.transform, ""), typeof(RectTransform), typeof(Button));
		if (newSave)
		{
			// This button is given no action of its own; ClickPlay and then ShowCharCreation are
			// added as its listeners, in that order.
			Button button = global::Build.Button("NewSave", list.transform, null);
			NewSave create = button.gameObject.AddComponent<NewSave>();
			button.onClick.AddListener(create.ClickPlay);
			button.onClick.AddListener(create.ShowCharCreation);
			global::Build.Hover(button, create.MouseOver, null);
		}
		return list;
	}

	static CharCreation CharCreation(Transform canvas, MainMenuManager manager)
	{
		CharCreation creation = global::Build.Add<CharCreation>("CharCreation", canvas);
		// Two previews are built, one for each gender, and CharCreation keeps both.
		creation.maleChar = Preview("MalePreview", creation.transform, Gender.Male);
		creation.femaleChar = Preview("FemalePreview", creation.transform, Gender.Female);
		creation.inputName = global::Build.InputField("CharName", creation.transform);

		GenderSelect gender = global::Build.Add<GenderSelect>("GenderSelect", creation.transform);
		// All four selected and unselected sprites are blank.
		gender.maleSelected = new Sprite();
		gender.maleUnselected = new Sprite();
		gender.femaleSelected = new Sprite();
		gender.femaleUnselected = new Sprite();
		// The Image is added to the button's own object and kept as gender.male; the female button
		// below gets the same treatment.
		gender.male = global::Build.Button("Male", gender.transform, gender.SelectMale).gameObject.AddComponent<Image>();
		gender.female = global::Build.Button("Female", gender.transform, gender.SelectFemale).gameObject.AddComponent<Image>();
		creation.genderSelect = gender;

		global::Build.Button("PreviousFace", creation.transform, creation.PreviousFace);
		global::Build.Button("NextFace", creation.transform, creation.NextFace);
		global::Build.Button("PreviousHair", creation.transform, creation.PreviousHair);
		global::Build.Button("NextHair", creation.transform, creation.NextHair);
		global::Build.Button("PreviousHairColor", creation.transform, creation.PreviousHairColor);
		global::Build.Button("NextHairColor", creation.transform, creation.NextHairColor);
		// The four facial-hair buttons are stored on GenderSelect, while the face, hair and skin
		// buttons are not kept.
		gender.leftBeard = global::Build.Button("PreviousFacialHair", creation.transform, creation.PreviousFacialHair);
		gender.rightBeard = global::Build.Button("NextFacialHair", creation.transform, creation.NextFacialHair);
		gender.leftBeardColor = global::Build.Button("PreviousFacialHairColor", creation.transform, creation.PreviousFacialHairColor);
		gender.rightBeardColor = global::Build.Button("NextFacialHairColor", creation.transform, creation.NextFacialHairColor);
		global::Build.Button("PreviousSkinColor", creation.transform, creation.PreviousSkinColor);
		global::Build.Button("NextSkinColor", creation.transform, creation.NextSkinColor);
		// EnterGame calls the manager's SaveCharAndLoadGame, and GenderSelect keeps the button as
		// okButton.
		gender.okButton = global::Build.Button("EnterGame", creation.transform, manager.SaveCharAndLoadGame);
		return creation;
	}

	// The character preview: the player's skeleton and appearance tables, set up once when it starts.
	static SpineCharacter Preview(string name, Transform parent, Gender gender)
	{
		GameObject preview = global::Build.Object(name, parent, typeof(SkeletonAnimation), typeof(SpineCharacter));
		SpineCharacter character = preview.GetComponent<SpineCharacter>();
		// gender is set on the character before Creatures.Appearance is called with the same
		// gender.
		character.gender = gender;
		Creatures.Appearance(character, gender);
		// updateArmors is off and autoInit is on, so set-up happens when the preview starts.
		character.updateArmors = false;
		character.autoInit = true;
		return character;
	}

	static Options Options(Transform canvas)
	{
		Options options = global::Build.Add<Options>("OptionsMenu", canvas);
		options.anim = options.gameObject.AddComponent<Animator>();
		options.tabGame = global::Build.Button("TabGame", options.transform, options.SelectGame);
		options.tabVideo = global::Build.Button("TabVideo", options.transform, options.SelectVideo);
		options.tabAudio = global::Build.Button("TabAudio", options.transform, options.SelectAudio);
		options.tabControls = global::Build.Button("TabControls", options.transform, options.SelectControls);
		// Each tab's Image is added to that tab button's own object.
		options.imgTabGame = options.tabGame.gameObject.AddComponent<Image>();
		options.imgTabVideo = options.tabVideo.gameObject.AddComponent<Image>();
		options.imgTabAudio = options.tabAudio.gameObject.AddComponent<Image>();
		options.imgTabControls = options.tabControls.gameObject.AddComponent<Image>();
		// The casts need Build.Object to return a RectTransform for these containers, otherwise
		// they throw.
		options.gameContainer = (RectTransform)global::Build.Object("GameOptions", options.transform).transform;
		options.videoContainer = (RectTransform)global::Build.Object("VideoOptions", options.transform).transform;
		options.audioContainer = (RectTransform)global::Build.Object("AudioOptions", options.transform).transform;
		options.controlsContainer = (RectTransform)global::Build.Object("ControlsOptions", options.transform).transform;
		return options;
	}
}
