// The sub-menus of the main menu scene
public enum Menu {
    MainMenu,
    CharCreation,
    SinglePlayerSaves,
    MultiplayerSaves,
    Options
}
