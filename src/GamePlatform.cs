/*
 * Static platform queries. IsTV, IsButtonRemoteTV and HasKeyInput all return
 * BundleVersionBindings.IsDeviceTV, and isAppleTV always returns false.
 */
using UnityEngine;

public class GamePlatform
{
	public static bool IsTV
	{
		get
		{
			return BundleVersionBindings.IsDeviceTV;
		}
	}

	public static bool IsButtonRemoteTV
	{
		get { return BundleVersionBindings.IsDeviceTV; }
	}

	public static bool isAppleTV
	{
		get
		{
			return false;
		}
	}

	public static bool HasKeyInput
	{
		get
		{
			return BundleVersionBindings.IsDeviceTV;
		}
	}
}
