/// <summary>
/// Game states; MainGame is an alias with the same value as Playing.
/// </summary>
public enum GameState {
    Playing,
    MainGame = Playing,
    Dialogue
}
