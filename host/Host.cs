// The start's API (for Program and tests): a fresh engine with the game's scenes, typed commands
// run as frames and input, and the screen printed as text: the texts of the active text
// components (UI texts, world texts in the camera's view, GUI labels) and the active buttons.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    static int msFrame;
    static int msExceptionsShown;

    public static bool QuitRequested { get; private set; }

    /// <summary>
    /// A fresh start: the engine reset, the scenes registered, the game's preloader run (the
    /// named scene, or else the first one) and its first frame run. Returns the screen.
    /// </summary>
    public static string Start(string scene = null)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER")))
        {
            Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:13888");
        }
        Engine.Reset();
        HostPrefabs.Current = null;
        msFrame = 0;
        msLastTapFrame = -100;
        msExceptionsShown = 0;
        QuitRequested = false;
        HostScene.Register();
        Preloader.Load(scene);
        Frames(1);
        return Screen();
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !QuitRequested; i++)
        {
            Engine.Frame();
            msFrame++;
        }
        ReportExceptions();
    }

    /// <summary>
    /// Runs one command line and returns the screen after it (or an error line).
    /// </summary>
    public static string Run(string commandLine)
    {
        string[] a = commandLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0)
        {
            return Screen();
        }
        string arg = a.Length > 1 ? commandLine.Trim().Substring(a[0].Length).Trim() : null;
        try
        {
            switch (a[0].ToLowerInvariant())
            {
                case "frames":
                    Frames(int.Parse(a[1]));
                    break;
                case "click":
                    if (!Click(arg))
                    {
                        return "no button " + arg + "\n" + Screen();
                    }
                    Frames(1);
                    break;
                case "key":
                    Engine.SetKey(Key(a[1]), true);
                    Frames(1);
                    Engine.SetKey(Key(a[1]), false);
                    Frames(1);
                    break;
                case "hold":
                    Engine.SetKey(Key(a[1]), true);
                    Frames(1);
                    break;
                case "release":
                    Engine.SetKey(Key(a[1]), false);
                    Frames(1);
                    break;
                case "tap":
                    if (a.Length == 2)
                    {
                        // tap NAME: at the screen point of that object.
                        Vector3 p = ScreenPoint(a[1]);
                        Tap(p.x, p.y);
                    }
                    else
                    {
                        Tap(Num(a[1]), Num(a[2]));
                    }
                    break;
                case "swipe":
                    Swipe(Num(a[1]), Num(a[2]), Num(a[3]), Num(a[4]));
                    break;
                case "pause":
                    Engine.ApplicationPause(true);
                    break;
                case "resume":
                    Engine.ApplicationPause(false);
                    Frames(1);
                    break;
                case "screen":
                    break;
                case "quit":
                    Quit();
                    return "bye";
                default:
                    return "unknown command: " + a[0] + " (frames N, click NAME, key NAME, hold NAME, release NAME, tap X Y, swipe X Y DX DY, pause, resume, screen, quit)";
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            return "bad command: " + commandLine;
        }
        return Screen();
    }

    public static void Quit()
    {
        if (!QuitRequested)
        {
            Engine.ApplicationQuit();
            QuitRequested = true;
        }
    }

    /// <summary>
    /// Where the game camera shows the active object of that name, in screen pixels.
    /// </summary>
    public static Vector3 ScreenPoint(string objectName)
    {
        foreach (GameObject go in Engine.Objects)
        {
            if (go.activeInHierarchy && go.name == objectName)
            {
                return GameCamera.mainCamera.WorldToScreenPoint(go.transform.position);
            }
        }
        throw new ArgumentException("no object " + objectName);
    }

    static float Num(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static KeyCode Key(string name)
    {
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    static int msTapCount;
    static int msLastTapFrame = -100;
    static Vector2 msLastTap;

    static Touch Finger(float x, float y, TouchPhase phase)
    {
        Touch t = new Touch();
        t.fingerId = 0;
        t.position = new Vector2(x, y);
        t.phase = phase;
        t.tapCount = msTapCount;
        return t;
    }

    /// <summary>
    /// A touch down and up again a frame later; a second tap at the same place within 0.3 s counts
    /// as a double tap, as on a phone.
    /// </summary>
    static void Tap(float x, float y)
    {
        bool again = msFrame - msLastTapFrame <= 18 && (new Vector2(x, y) - msLastTap).sqrMagnitude < 400f;
        msTapCount = again ? msTapCount + 1 : 1;
        msLastTapFrame = msFrame;
        msLastTap = new Vector2(x, y);
        Engine.SetTouches(Finger(x, y, TouchPhase.Began));
        Frames(1);
        Engine.SetTouches(Finger(x, y, TouchPhase.Ended));
        Frames(1);
        Engine.SetTouches();
        Frames(1);
    }

    /// <summary>
    /// A touch that moves by (dx, dy) over three frames, then lifts.
    /// </summary>
    static void Swipe(float x, float y, float dx, float dy)
    {
        msTapCount = 1;
        Engine.SetTouches(Finger(x, y, TouchPhase.Began));
        Frames(1);
        for (int i = 1; i <= 3; i++)
        {
            Engine.SetTouches(Finger(x + dx * i / 3f, y + dy * i / 3f, TouchPhase.Moved));
            Frames(1);
        }
        Engine.SetTouches(Finger(x + dx, y + dy, TouchPhase.Ended));
        Frames(1);
        Engine.SetTouches();
        Frames(1);
    }

    /// <summary>
    /// Clicks the active, interactable button of that object name, or else the one whose label
    /// (its child texts) reads so, as a dialog's buttons are known by their titles. The event
    /// system gives the click in the next frame's Update, as a touch is.
    /// </summary>
    static bool Click(string name)
    {
        Button found = null;
        foreach (Button b in Buttons())
        {
            if (b.gameObject.name == name)
            {
                found = b;
                break;
            }
        }
        if (found == null)
        {
            foreach (Button b in Buttons())
            {
                foreach (Text t in b.GetComponentsInChildren<Text>())
                {
                    if (found == null && t.text == name)
                    {
                        found = b;
                    }
                }
            }
        }
        if (found == null)
        {
            return false;
        }
        EventSystem.current.Click(found.gameObject);
        return true;
    }

    // ---- the screen ----

    /// <summary>
    /// False when a CanvasGroup above hides the object (alpha 0).
    /// </summary>
    static bool Shown(GameObject go)
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            CanvasGroup g = t.GetComponent<CanvasGroup>();
            if (g != null && g.alpha <= 0f)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A world-space text shows when it lies in front of the game camera, inside its view, and
    /// the camera draws.
    /// </summary>
    static bool InView(Transform t)
    {
        if (GameCamera.Instance == null)
        {
            return false;
        }
        Camera cam = GameCamera.mainCamera;
        if (cam.cullingMask == 0 || !cam.enabled)
        {
            return false;
        }
        Vector3 v = cam.WorldToViewportPoint(t.position);
        return v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
    }

    /// <summary>
    /// False when a CanvasGroup above lets raycasts through (blocksRaycasts off), as Unity's
    /// raycaster then hits none of the graphics under it; a group that ignores its parents ends
    /// the walk.
    /// </summary>
    static bool Hit(GameObject go)
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
            {
                if (!g.blocksRaycasts)
                {
                    return false;
                }
                if (g.ignoreParentGroups)
                {
                    return true;
                }
            }
        }
        return true;
    }

    static bool On(Behaviour b)
    {
        return b.enabled && b.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// The sorting order of the top canvas that covers the screen: a backdrop (an Image on the
    /// canvas's own object) stops the raycast for the canvases sorted below it.
    /// </summary>
    static int TopCover()
    {
        int top = int.MinValue;
        foreach (Canvas c in UnityEngine.Object.FindObjectsOfType<Canvas>())
        {
            Image backdrop = c.GetComponent<Image>();
            if (backdrop != null && On(backdrop) && On(c) && Shown(c.gameObject) && Hit(c.gameObject))
            {
                top = Math.Max(top, c.sortingOrder);
            }
        }
        return top;
    }

    public static List<Button> Buttons()
    {
        List<Button> list = new List<Button>();
        int top = TopCover();
        foreach (GameObject go in Engine.Objects)
        {
            if (!go.activeInHierarchy)
            {
                continue;
            }
            Button b = go.GetComponent<Button>();
            if (b != null && b.IsActive() && b.IsInteractable() && Shown(go) && Hit(go) && go.GetComponentInParent<Canvas>().sortingOrder >= top)
            {
                list.Add(b);
            }
        }
        return list;
    }

    /// <summary>
    /// The texts on screen, in the order the objects were made.
    /// </summary>
    public static List<string> Texts()
    {
        List<string> list = new List<string>();
        foreach (GameObject go in Engine.Objects)
        {
            if (!go.activeInHierarchy || !Shown(go))
            {
                continue;
            }
            foreach (Component c in go.GetComponents<Component>())
            {
                string text = null;
                if (c is Text && On((Text)c))
                {
                    text = ((Text)c).text;
                }
                else if (c is TMPro.TMP_Text && On((TMPro.TMP_Text)c))
                {
                    text = ((TMPro.TMP_Text)c).text;
                }
                else if (c is UILabel && On((UILabel)c))
                {
                    text = ((UILabel)c).text;
                }
                else if (c is GUIText && On((GUIText)c))
                {
                    text = ((GUIText)c).text;
                }
                else if (c is TextMesh && InView(go.transform))
                {
                    text = ((TextMesh)c).text;
                }
                else if (c is EasyFontTextMesh && On((EasyFontTextMesh)c) && InView(go.transform))
                {
                    text = ((EasyFontTextMesh)c).Text;
                }
                if (!string.IsNullOrEmpty(text))
                {
                    list.Add(text);
                }
            }
        }
        list.AddRange(Engine.GuiLabels);
        return list;
    }

    public static string Screen()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("== frame ").Append(msFrame).Append(" (").Append(Application.loadedLevelName).Append(") ==\n");
        foreach (string text in Texts())
        {
            sb.Append(text).Append('\n');
        }
        sb.Append("buttons:");
        foreach (Button b in Buttons())
        {
            sb.Append(" [").Append(b.gameObject.name).Append(']');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Errors the game's code threw (the engine catches them, as Unity does) go to stderr.
    /// </summary>
    static void ReportExceptions()
    {
        for (; msExceptionsShown < Engine.Exceptions.Count; msExceptionsShown++)
        {
            Exception e = Engine.Exceptions[msExceptionsShown];
            Console.Error.WriteLine("exception: " + e.GetType().Name + ": " + e.Message + " " + FirstFrame(e));
        }
    }

    static string FirstFrame(Exception e)
    {
        string trace = e.StackTrace ?? "";
        int nl = trace.IndexOf('\n');
        return (nl > 0 ? trace.Substring(0, nl) : trace).Trim();
    }
}
