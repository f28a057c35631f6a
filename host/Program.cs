// The start: does the engine's part (scenes, frame loop, typed input) and prints what the screen shows.
// An argument names the scene to start in (GameReset), as the editor plays the scene that is open.
// Commands, one a line on stdin: frames N, click NAME, key NAME, hold NAME, release NAME, tap X Y (or
// tap OBJECT), swipe X Y DX DY, pause, resume, screen, quit; the end of input quits too.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.WriteLine(Host.Start(args.Length > 0 ? args[0] : null));
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0)
            {
                Console.WriteLine(Host.Run(line));
            }
        }
        Host.Quit();
        return 0;
    }
}
