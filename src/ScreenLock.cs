using UnityEngine;

// Singleton class to handle locking and unlocking the screen from going to sleep (dimming)
// while the application is running.
public class ScreenLock : MonoBehaviour 
{
	private static AndroidJavaObject msAndroidActivity;
	private static AndroidJavaObject msAndroidApplication;
	private static ScreenLock msObjectInstance;

	private static bool msSleepAllowed;		// we need to track state in Unity anyway for iOS to work
	private static bool msAllowSleep;
	private static float msAllowSleepAfter;

	public static readonly float kMinTimeBeforeAllowingSleep = 15f;

	private void LateUpdate()
	{
		// Only the instance created by InitObject runs the timer, so any extra copy does nothing.
		if (msObjectInstance != this)
			return;

		if (msAllowSleep && 
			Time.realtimeSinceStartup > msAllowSleepAfter)
		{
			SetStayAwake(false);

			msSleepAllowed = true;
			msAllowSleep = false;
		}
	}

	private static void SetStayAwake(bool stayAwake)
	{
		Screen.sleepTimeout = (stayAwake) ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
	}

	private static void InitObject()
	{
		if (msObjectInstance != null)
			return;

		// create instance
		GameObject screenLockObject = new GameObject("ScreenLock");

		msObjectInstance = screenLockObject.AddComponent<ScreenLock>();

		// never destroy this object
		GameObject.DontDestroyOnLoad(screenLockObject);

		// A fresh instance starts by keeping the screen awake.
		SetStayAwake(true);
		msSleepAllowed = false;
	}

	// prevent screen from sleeping
	public static void StayAwake()
	{
		// ensure object has been created;
		InitObject();

		// clear sleep allowed flag
		if (msSleepAllowed)
		{
			SetStayAwake(true);
			msSleepAllowed = false;
		}

		// Cancels any pending AllowSleep deadline.
		msAllowSleep = false;
	}

	// allow screen to sleep
	public static void AllowSleep()
	{
		// ensure object has been created;
		InitObject();

		// Repeated calls keep the first deadline rather than pushing it back. Sleep is allowed 15
		// s after the first call.
		if (!msAllowSleep)
		{
			msAllowSleep = true;
			msAllowSleepAfter = Time.realtimeSinceStartup + kMinTimeBeforeAllowingSleep;
		}
	}
}
