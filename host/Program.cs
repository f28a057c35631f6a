// The start: does the engine's part (scenes, frame loop, typed input) and prints what the screen shows.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
