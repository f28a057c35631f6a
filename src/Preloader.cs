public static class Preloader
{
    // The game's scene (MainMenu and Autobahn): the first scene, index 0, that GameResetScene returns to.
    public static int LoadedScene = 0;
}
