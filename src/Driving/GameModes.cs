namespace Driving
{
    /// <summary>
    /// The screens of the game: MainPage keeps one in GameState.
    /// </summary>
    public enum GameModes
    {
        MODE_TITLE,
        MODE_INSTRUCT,
        MODE_GAME,
        MODE_WIN,
        MODE_WIN2,
        MODE_DEAD
    }
}
