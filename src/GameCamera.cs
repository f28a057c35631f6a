/*
 * Keeps a static handle to the scene's camera and its transform, set in Awake and cleared on
 * destroy. It can blank the view by setting the culling mask to zero and restore the mask saved in
 * Awake.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
	public bool screenshotQueued;
	private Transform mTransform;
	private Camera mCamera;
	private int mCullingMask;
	public float lowerCameraLimit = 10f;
	private static GameCamera msInstance = null;

	public static GameCamera Instance
	{
		get { return msInstance; }
	}

	/// <summary>
	/// These properties dereference msInstance, so they need a live instance.
	/// </summary>
	public static Camera mainCamera
	{
		get { return msInstance.mCamera; }
	}

	public static Transform mainCameraTransform
	{
		get { return msInstance.mTransform; }
	}

	private void Awake()
	{
		msInstance = this;
		mTransform = GetComponent<Transform>();
		mCamera = GetComponent<Camera>();
		mCullingMask = mCamera.cullingMask;
	}

	private void OnDestroy()
	{
		if (msInstance == this)
		{
			msInstance = null;
		}
	}

	public void SetEnabled(bool enabled)
	{
		mCamera.cullingMask = ((!enabled) ? 0 : mCullingMask);
	}
}
