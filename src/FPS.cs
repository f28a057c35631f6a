/*
 * Measures frame rate in real time, shows it in a GUIText, keeps average FPS for four game states,
 * and, outside the editor, steps the quality level up or down. While the game is not paused,
 * Update adds each real-time delta to one of four static counters (overall, menu, running game,
 * crashed). Once the load delay and the menu and input blocks allow it, Update averages per-frame
 * FPS over updateInterval. Each interval's mean goes into an eight-slot ring buffer. Once eight
 * fresh values exist, the median of a sorted copy decides whether the quality level changes. The
 * averages are logged when the component is destroyed.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
  public float updateInterval = 0.4f;
  public bool qualityChangeLogicEnabled = true;

  float accum = 0f;	// FPS accumulated over the interval
  int frames = 0;		// Frames drawn over the interval
  float timeleft;		// Left time for current interval
  
  float lastUpdate;	// Last full frame render time.

  /// <summary>
  /// Seconds of Time.deltaTime after load during which interval sampling is skipped.
  /// </summary>
  float mSceneLoadingBlock = 0.5f;
  float increaseBlocked;
  /// <summary>
  /// Doubles after every quality decrease, so successive drops block increases for 5, 10, 20
  /// seconds and so on.
  /// </summary>
  float increaseBlock = 5;

  GUIText mGuiText;

  public static float[] FRAMETIMES = new float[8];
  public static float[] FRAMETIMES2 = new float[8];
  public static int FRAMETIMES_IDX = 0;
  public static int FRAMES_SINCE_START = 0;
  public static float averageFps = 30.0f;
  public static float lowerBound = 30f;
  public static float upperBound = 50f;
  private static bool msInitialized = false;

  void  Start()
  {
    mGuiText = GetComponent<GUIText>();

    // The bool conversion of a Unity Object is false for a missing or destroyed component.
    if (mGuiText == false)
    {
      UnityEngine.Debug.Log("UtilityFramesPerSecond needs a GUIText component!");
      enabled = false;
      return;
    }

    timeleft = updateInterval;
    lastUpdate = Time.realtimeSinceStartup;

    // Counts sampled intervals, not frames. Resetting it makes the median wait for eight fresh
    // intervals.
    FRAMES_SINCE_START = 0;
    msInitialized = true;
  }

  struct FrameCounter
  {
    private float frameTime;
    private int frameCount;

    public void Record(float deltaTime)
    {
      frameTime += deltaTime;
      frameCount++;
    }

    public float AverageFps
    {
      get
      {
        // Returns 0 instead of dividing by zero when nothing was recorded.
        if (frameCount == 0 || frameTime == 0f)
        {
          return 0;
        }
        return frameCount / frameTime;
      }
    }
  }

  static FrameCounter totalFrames;
  static FrameCounter totalGameFrames;
  static FrameCounter totalCrashFrames;
  static FrameCounter totalMenuFrames;

  void PrintFrameStats()
  {
    UnityEngine.Debug.Log(string.Format("[FPS] Average FPS (overall/menu/game/crash): {0:0.00}/{1:0.00}/{2:0.00}/{3:0.00}",
      totalFrames.AverageFps,
      totalMenuFrames.AverageFps,
      totalGameFrames.AverageFps,
      totalCrashFrames.AverageFps));
  }

  void OnDestroy()
  {
    PrintFrameStats();
  }

  void  Update()
  {
    float time = Time.realtimeSinceStartup;
    float deltaTime = time - lastUpdate;

    lastUpdate = time;

    if (!TimeManager.IsPaused)
    {
      totalFrames.Record(deltaTime);

      if (MainMenu.Instance != null && MainMenu.Instance.GameStarted)
      {
        if (PlayerCar.active != null && PlayerCar.active.car.HasCrashed)
        {
          totalCrashFrames.Record(deltaTime);
        }
        else
        {
          totalGameFrames.Record(deltaTime);
        }
      }
      else
      {
        totalMenuFrames.Record(deltaTime);
      }
    }

    mSceneLoadingBlock -= Time.deltaTime;

    if (mSceneLoadingBlock > 0f
      || (MainMenu.Instance != null && MainMenu.Instance.mode != MainMenu.MenuMode.Default)
      || GameScene.InputBlocked)
    {
      return;
    }

    timeleft -= deltaTime;
    // The interval value is the mean of per-frame FPS, not frames over time. Frames of 0.02 s and
    // 0.04 s give (50 + 25) / 2 = 37.5, where 2 / 0.06 would give 33.3.
    accum += 1f / deltaTime;
    ++frames;
    
    increaseBlocked -= deltaTime;
    if (increaseBlocked < 0)
      increaseBlocked = 0;
    
    // Interval ended - update FPS quality
    if (timeleft <= 0.0)
    {
      if (Time.timeScale > 0)
      {
        float currentFps = accum / frames;
        // Exponential smoothing with weight 0.1: an average of 30 and a current value of 50 give
        // 32.
        averageFps = (averageFps * 9 + currentFps) / 10;
        
        FRAMETIMES[FRAMETIMES_IDX] = currentFps;
        FRAMETIMES_IDX = (FRAMETIMES_IDX + 1) % FRAMETIMES.Length;
        ++FRAMES_SINCE_START;
        
        // Every quality change resets this count, so the new level is judged on eight new samples.
        if (FRAMES_SINCE_START >= FRAMETIMES.Length)
        {
          for (int i = 0; i < FRAMETIMES.Length; ++i)
            FRAMETIMES2[i] = FRAMETIMES[i];

          int j;
          float val;

          // Insertion sort on the copy, which leaves the ring buffer's order intact.
          for (int i = 1; i < FRAMETIMES2.Length; ++i)
          {
              val = FRAMETIMES2[i];
              j = i - 1;

              while(j >= 0 && FRAMETIMES2[j] > val)
              {
                  FRAMETIMES2[j + 1] = FRAMETIMES2[j];
                  j = j - 1;
              }
              FRAMETIMES2[j + 1] = val;
          }

          // With eight entries this is index 4, the upper of the two middle values.
          float median = FRAMETIMES2[FRAMETIMES2.Length / 2];
          
          if (!Application.isEditor && qualityChangeLogicEnabled)
          {
            // Quality changes only while no game is running and input is not blocked.
            if (MainMenu.Instance == null || (!MainMenu.Instance.GameStarted && !GameScene.InputBlocked))
            {
              if (!GameSession.IsLegacyDevice())
              {
                if (median < lowerBound)
                {
                  QualitySettings.DecreaseLevel();
                  FRAMES_SINCE_START = 0;
                  // Each decrease adds the current block time to the wait before the next increase
                  // is allowed.
                  increaseBlocked += increaseBlock;
                  increaseBlock *= 2;
                }
                else if (median > upperBound && increaseBlocked <= 0f)
                {
                  QualitySettings.IncreaseLevel();
                  FRAMES_SINCE_START = 0;
                }
              }
            }
          }
        }
        
        if (mGuiText != null && mGuiText.enabled)
        {
          mGuiText.text = string.Format("{0:F2} FPS", currentFps);
          if (currentFps < 10)
            mGuiText.material.color = Color.red;
          else if (currentFps < 28)
            mGuiText.material.color = Color.yellow;
          else
            mGuiText.material.color = Color.green;
        }
      }
      
      // Also runs when timeScale is 0, so an interval that ends with time stopped is discarded.
      timeleft = updateInterval;
      accum = 0.0F;
      frames = 0;
    }
  }
}
