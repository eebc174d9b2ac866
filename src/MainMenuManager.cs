using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour {
    // Variables
    public Title title; // Title Window
    public MenuOption menuOption; // First Menu (the beginning one, also known as Menu)
    public MainMenuBack back; // Back Button above the Title
    public CharCreation charCreation; // Character Creation (2nd Menu)
    public Options options; // Options Menu
    public Animator charCreationAnim; // Animator for the second menu
    public SaveList singlePlayerSaveList; // SaveList for Single Player
    public SaveList multiplayerSaveList; // SaveList for Multiplayer
    private Menu currentMenu; // The current Menu. Reloads the Title everytime the menu is changed

    private static MainMenuManager instance; // Instance
    public static bool isActive {
        get {
            return instance != null;
        }
    }
    public static MainMenuManager Instance {
        get {
            return instance;
        }
    }

    public Menu CurrentMenu {
        get {
            return currentMenu;
        }

        set {
            currentMenu = value;
            switch(currentMenu) {
                case Menu.MainMenu:
                    title.Out();
                    break;
                case Menu.CharCreation:
                    title.SetTitle(LanguageManager.Instance.GetLanguageString("Character Creation"));
                    break;
                case Menu.SinglePlayerSaves:
                    title.SetTitle(LanguageManager.Instance.GetLanguageString("Single Player"));
                    break;
                case Menu.MultiplayerSaves:
                    title.SetTitle(LanguageManager.Instance.GetLanguageString("Multiplayer"));
                    break;
                case Menu.Options:
                    title.SetTitle(LanguageManager.Instance.GetLanguageString("Options"));
                    break;
            }
        }
    }

    // Sets the instance object
    private void Awake() {
        instance = this;
    }

    // Shows the main menu options window
    public void ShowMainMenu() {
        // hide the save if the menu before was the loading menu
        switch(currentMenu) {
            case Menu.SinglePlayerSaves:
                singlePlayerSaveList.Hide();
                break;
            case Menu.Options:
                options.Hide();
                break;
        }

        menuOption.Intro();

        CurrentMenu = Menu.MainMenu;
    }

    //Shows the single player save list
    public void ShowSinglePlayerSaves() {
        // play exit animations from the menu before
        switch (currentMenu) {
            case Menu.MainMenu:
                menuOption.Out();
                break;
            case Menu.CharCreation:
                charCreationAnim.Play("MenuOut");
                break;
        }

        menuOption.Out();
        singlePlayerSaveList.Show();

        back.ShowBack(Menu.MainMenu);

        CurrentMenu = Menu.SinglePlayerSaves;
    }

    // Gives the user the option to create a character
    public void ShowCharCreation() {
        // play exit animations from the menu before
        switch (currentMenu) {
            case Menu.SinglePlayerSaves:
                singlePlayerSaveList.Hide();
                break;
        }

        charCreationAnim.Play("MenuIntro");
        back.ShowBack(Menu.SinglePlayerSaves);
        CurrentMenu = Menu.CharCreation;
    }

    // Shows the options
    public void ShowOptions() {
        switch(currentMenu) {
            case Menu.MainMenu:
                menuOption.Out();
                break;
        }

        options.Show();
        back.ShowBack(Menu.MainMenu);
        CurrentMenu = Menu.Options;
    }

    // Called from the ENTER GAME button
    // Saves the character and loads the game
    public void SaveCharAndLoadGame() {
        SaveChar();
        SceneManager.LoadScene("Region");
    }

    // Saves the character to disk
    public void SaveChar() {
        string path = Application.dataPath;
        int saveNumber = 1;
        while(Directory.Exists(path + "/../Save/save" + saveNumber)) {
            saveNumber++;
        }

        string newSavePath = "save" + saveNumber;
        PlayerPrefs.SetString("saveName", newSavePath);

        // Creates the Save Folder
        if(!Directory.Exists(path + "/../Save")) {
            Directory.CreateDirectory(path + "/../Save");
        }

        // Creates the save folder
        if (!Directory.Exists(path + "/../Save/" + newSavePath)) {
            Directory.CreateDirectory(path + "/../Save/" + newSavePath);
        }

        // Creates the Player folder
        if (!Directory.Exists(path + "/../Save/" + newSavePath + "/Player")) {
            Directory.CreateDirectory(path + "/../Save/" + newSavePath + "/Player");
        }

        using (FileStream fs = File.Open(Application.dataPath + "/../Save/" + newSavePath + "/Player/player.pf", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)) {
            using (BinaryWriter writer = new BinaryWriter(fs)) {
                // 1, 2
                writer.Write((byte)charCreation.genderSelect.CurrentGender);
                writer.Write("region1"); // region name, temp value

                // 3, 4
                writer.Write((float)0); // start player position x, temp consider spawn point
                writer.Write((float)0); // start player position y, temp consider spawn point

                // 5
                writer.Write(true); // Player Visibility

                // 6, 7
                writer.Write(charCreation.CharName); // char name
                writer.Write(string.Empty); // affiliation

                // 8, 9, 10, 11
                writer.Write((byte)charCreation.SelectedSkinColor);
                writer.Write(charCreation.SelectedFace);
                writer.Write(charCreation.SelectedHair);
                writer.Write((byte)charCreation.SelectedHairColor);

                // 12, 13
                if (charCreation.genderSelect.CurrentGender == Gender.Male) {
                    writer.Write(charCreation.SelectedFacialHair);
                    writer.Write((byte)charCreation.SelectedFacialHairColor);
                }
            }
        }
    }

    // Quit Button
    public void Quit() {
        Application.Quit();
    }
}
