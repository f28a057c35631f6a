/*
 * Fades this image's alpha toward fully opaque over duration seconds of real time, so time scale
 * has no effect. When a reference image is set, its colour is copied, it is hidden, and the fade
 * starts from its alpha instead of zero.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class BlackOutImage : MonoBehaviour
{
    public float duration = .5f;
    public Image referenceImage;

    private Image mImage;
    private float mStartTime;

    private void Awake()
    {
        mImage = GetComponent<Image>();
    }

    private void Start()
    {
        mStartTime = Time.realtimeSinceStartup;
        if (referenceImage != null)
        {
            mImage.color = referenceImage.color;
            referenceImage.enabled = false;
        }
    }

    private void Update()
    {
        var t = (Time.realtimeSinceStartup - mStartTime) / duration;
        if (t > 1) t = 1;
        var color = mImage.color;
        if (referenceImage != null)
        {
            t = Mathf.Lerp(referenceImage.color.a, 1f, t);
        }

        color.a = t;
        mImage.color = color;
    }
}
