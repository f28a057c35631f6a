/*
 * Animates a button sprite between a default and a selected look. With key input, selection comes
 * from the event system: selectedState eases between 0 and 1 at toggleSpeed per second to blend
 * colour and scale, and while unselected the tilt set through SetTilt drifts back to zero; tilt
 * maps to a rotation of up to maxTiltDegrees. Without key input, the sprite's own image is hidden
 * once, and pointer down or up drives the colour of the first child image instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class TiltableSprite : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private float curTiltX;
    private float curTiltY;

    private float selectedState;

    private bool deactivatedTiltSprite = false;

    private Vector3 defaultSize = Vector3.one;

    private bool pointerDown = false;

    public void SetTilt(float tiltX, float tiltY)
    {
        curTiltX = Mathf.Clamp(tiltX, -1f, 1f);
        curTiltY = Mathf.Clamp(tiltY, -1f, 1f);
    }

    public bool IsSelected
    {
        get
        {
            return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
        }
    }

    public float TiltX
    {
        get
        {
            return curTiltX;
        }
    }

    public float TiltY
    {
        get
        {
            return curTiltY;
        }
    }

    /// <summary>
    /// These are static, so the switch to touch colours and speed in Update changes them for every
    /// instance.
    /// </summary>
    private static Color defaultColor = new Color(0.5f, 0.5f, 0.5f, 0.3f);
    private static Color selectedColor = new Color(0.75f, 0.75f, 0.75f, .75f);
    private static float toggleSpeed = 10f;
    private static float selectedSizeFact = 1f;
    private static float maxTiltDegrees = 15f;
    private static float tiltResetSpeed = 10f;

    private void Update()
    {		
		if(GamePlatform.HasKeyInput)
		{
			if (!IsSelected)
			{
				selectedState -= Time.deltaTime * toggleSpeed;

				// deselecting
				if (selectedState < 0f)
					selectedState = 0f;

				// Reset tilt
				if (Mathf.Abs(curTiltX) > 0f)
				{
					// Shrinks the magnitude toward zero while keeping the sign; e.g. 0.5 at
					// tiltResetSpeed 10 and a 0.02 s frame becomes 0.3.
					var amount = Mathf.Abs(curTiltX) - Time.deltaTime * tiltResetSpeed;
					if (amount < 0f) amount = 0f;
					curTiltX = Mathf.Sign(curTiltX) * amount;
				}
				if (Mathf.Abs(curTiltY) > 0f)
				{
					var amount = Mathf.Abs(curTiltY) - Time.deltaTime * tiltResetSpeed;
					if (amount < 0f) amount = 0f;
					curTiltY = Mathf.Sign(curTiltY) * amount;
				}
			}
			else
			{
				selectedState += Time.deltaTime * toggleSpeed;

				// selecting
				if (selectedState > 1f)
					selectedState = 1f;
			}

			// Transform state to rotation
			float rotZ = Mathf.Sin(curTiltX * Mathf.PI * 0.5f) * maxTiltDegrees;
			// A sine curve eases tilt into an angle: a tilt of 1 gives 15 degrees and 0.5 gives
			// about 10.6.
			float rotX = Mathf.Sin(curTiltY * Mathf.PI * 0.5f) * maxTiltDegrees;

			GetComponent<Image>().color = Color.Lerp(defaultColor, selectedColor, selectedState);
			// With selectedSizeFact at 1 the scale stays at defaultSize whatever the state.
			GetComponent<RectTransform>().localScale = defaultSize * Mathf.Lerp(1f, selectedSizeFact, selectedState);
			GetComponent<RectTransform>().localRotation = Quaternion.Euler(rotX, rotZ, 0f);
		}
		else
		{

			if (!deactivatedTiltSprite)
			{
				GetComponent<Image>().enabled = false;
				deactivatedTiltSprite = true;

				defaultColor = new Color(1f, 1f, 1f, 1f);
				selectedColor = new Color(0.7f,0.7f, 0.7f, 1f);
				toggleSpeed = 15f;
			}

			if (pointerDown)
			{
				selectedState += Time.deltaTime * toggleSpeed;
				if (selectedState > 1f)
					selectedState = 1f;
			}
			else
			{
				selectedState -= Time.deltaTime * toggleSpeed;
				if (selectedState < 0f)
					selectedState = 0f;
			}


			transform.GetChild(0).GetComponent<Image>().color = Color.Lerp(defaultColor, selectedColor, selectedState);
		}

    }

    public void OnPointerDown(PointerEventData data)
    {
        pointerDown = true;
    }

    public void OnPointerUp(PointerEventData data)
    {
        pointerDown = false;
    }
}
