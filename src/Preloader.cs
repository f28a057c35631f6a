public static class Preloader
{
    /// <summary>
    /// The game's scene (MainMenu and Autobahn): the first scene, index 0, that GameResetScene
    /// returns to.
    /// </summary>
    public static int LoadedScene = 0;
}
