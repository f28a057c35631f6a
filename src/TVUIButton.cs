/*
 * Animates a 3D button for TV menus. Each frame it eases a 0-to-1 selection state toward whether
 * the linked button is the EventSystem's selected object, and blends color and scale from that
 * state. It also tilts the mesh by the remote's tilt value. While unselected the tilt decays to
 * zero, and after rotating, the button is lifted so its lowest corner stays level with its pivot
 * height.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using InControl;

[RequireComponent(typeof(MeshRenderer))]
public class TVUIButton : MonoBehaviour
{
	private float curTiltX;
	private float curTiltY;
	
	private static Color defaultColor = new Color(0.5f, 0.5f, 0.5f, 0.3f);
	
	private static Color selectedColor = new Color(0.75f, 0.75f, 0.75f, 0.75f);
	
	private static float selectedSizeFact = 1.1f;
	
	private static float toggleSpeed = 10f;
	
	private static float maxTiltDegrees = 1f;
	
	private static float maxTiltMoveRel = -0.02f;
	
	private static float tiltResetSpeed = 10f;
	
	/// <summary>
	/// Starts at -1, outside the 0..1 range, so the first Update always writes color and scale.
	/// </summary>
	private float lastSelectedState = -1f;

	private Vector3 defaultPosition = Vector3.zero;

	private Vector3 defaultSize = Vector3.one;

	private Transform transform;

	private MeshRenderer meshRenderer;

	private float selectedState;
	
	public GameObject button;

	private void Awake()
	{
		this.transform = base.GetComponent<Transform>();
		this.meshRenderer = base.GetComponent<MeshRenderer>();
		// Rest pose is captured once; Update rebuilds position and scale from it every frame, so
		// offsets never accumulate.
		this.defaultPosition = this.transform.localPosition;
		this.defaultSize = this.transform.localScale;
	}

	private void Update()
	{
		bool selected = this.button != null && EventSystem.current.currentSelectedGameObject == this.button;
		if (selected)
		{
			this.curTiltX = ATVRemoteInputModule.CurButtonTilt.x;
			this.curTiltY = ATVRemoteInputModule.CurButtonTilt.y;
			// At toggleSpeed 10 the state goes from 0 to 1 in about 0.1 seconds.
			this.selectedState += Time.deltaTime * TVUIButton.toggleSpeed;
			if (this.selectedState > 1f)
			{
				this.selectedState = 1f;
			}
		}
		else
		{
			this.selectedState -= Time.deltaTime * TVUIButton.toggleSpeed;
			if (this.selectedState < 0f)
			{
				this.selectedState = 0f;
			}
		}
		// Skips the material and scale writes while the state rests at 0 or 1. Reading
		// meshRenderer.material gives this renderer its own material instance.
		if (this.selectedState != this.lastSelectedState)
		{
			this.meshRenderer.material.color = Color.Lerp(TVUIButton.defaultColor, TVUIButton.selectedColor, this.selectedState);
			this.transform.localScale = this.defaultSize * Mathf.Lerp(1f, TVUIButton.selectedSizeFact, this.selectedState);
			this.lastSelectedState = this.selectedState;
		}
		if (!selected)
		{
			// Magnitude shrinks by tiltResetSpeed per second while the sign is kept, so a tilt of
			// 0.5 reaches 0 in 0.05 seconds.
			if (Mathf.Abs(this.curTiltX) > 0f)
			{
				float absTiltX = Mathf.Abs(this.curTiltX) - Time.deltaTime * TVUIButton.tiltResetSpeed;
				if (absTiltX < 0f)
				{
					absTiltX = 0f;
				}
				this.curTiltX = Mathf.Sign(this.curTiltX) * absTiltX;
			}
			if (Mathf.Abs(this.curTiltY) > 0f)
			{
				float absTiltY = Mathf.Abs(this.curTiltY) - Time.deltaTime * TVUIButton.tiltResetSpeed;
				if (absTiltY < 0f)
				{
					absTiltY = 0f;
				}
				this.curTiltY = Mathf.Sign(this.curTiltY) * absTiltY;
			}
		}
		float rollDegrees = 0f;
		float pitchDegrees = 0f;
		// Reset before rotating so the corner positions below are measured from the rest position.
		this.transform.localPosition = this.defaultPosition;
		if (!Mathf.Approximately(this.curTiltX, 0f) || !Mathf.Approximately(this.curTiltY, 0f))
		{
			// A tilt of 1 gives sin(pi/2) times maxTiltDegrees, which is 1 degree; a tilt of 0.5
			// gives about 0.71 degrees.
			rollDegrees = Mathf.Sin(this.curTiltX * Mathf.PI * 0.5f) * TVUIButton.maxTiltDegrees;
			pitchDegrees = Mathf.Sin(this.curTiltY * Mathf.PI * 0.5f) * TVUIButton.maxTiltDegrees;
			this.transform.localRotation = Quaternion.Euler(pitchDegrees, 0f, rollDegrees);
			float y = this.transform.position.y;
			float lowestY = y;
			// Samples the four corners of a unit square (±0.5 in local x and z) to find how far
			// the tilted mesh dips below its pivot height.
			for (int i = -1; i <= 1; i += 2)
			{
				for (int j = -1; j <= 1; j += 2)
				{
					Vector3 corner = this.transform.TransformPoint(new Vector3(0.5f * j, 0f, 0.5f * i));
					if (corner.y < lowestY)
					{
						lowestY = corner.y;
					}
				}
			}
			Vector3 localPosition = this.defaultPosition;
			// maxTiltMoveRel is negative, so a tilt x of 1 moves the button +0.02 of its width in
			// x, and a tilt y of 1 moves it -0.02 of its depth in z.
			localPosition.x -= this.curTiltX * TVUIButton.maxTiltMoveRel * this.defaultSize.x;
			localPosition.z += this.curTiltY * TVUIButton.maxTiltMoveRel * this.defaultSize.z;
			// Raises the button by the dip so the lowest corner ends at the rest height.
			localPosition.y += y - lowestY;
			this.transform.localPosition = localPosition;
		}
		else
		{
			this.transform.localRotation = Quaternion.identity;
		}
	}
}
