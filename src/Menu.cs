/// <summary>
/// Main menu screens that navigation, such as the back button, can target.
/// </summary>
public enum Menu {
    MainMenu,
    CharCreation,
    SinglePlayerSaves,
    MultiplayerSaves,
    Options
}
