/*
 * Keeps a UI element over a world object each frame by projecting the object's position plus
 * offset into viewport space. It scales the result by the parent rect's size and anchors it at the
 * parent's bottom-left corner.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class AlignWithWorldTransform : MonoBehaviour
{
    RectTransform mRectTransform = null;
    public Camera worldCamera = null;
    public Transform worldTransform = null;
    public Vector3 offset;

    void Awake()
    {
        mRectTransform = GetComponent<RectTransform>();
    }

    void LateUpdate()
    {
        if (worldTransform == null)
        {
            return;
        }

        Camera cam = worldCamera;

        if (cam == null)
        {
            cam = GameCamera.mainCamera;
        }

        var viewPos = cam.WorldToViewportPoint(worldTransform.position + offset);
        // Without a RectTransform parent, the position stays in 0–1 viewport units.
        Vector2 referenceSize = Vector2.one;
        RectTransform viewRect = mRectTransform.parent as RectTransform;

        if (viewRect != null)
        {
            referenceSize = viewRect.rect.size;
        }

        mRectTransform.anchorMin = Vector2.zero;
        mRectTransform.anchorMax = Vector2.zero;
        mRectTransform.anchoredPosition = new Vector2(viewPos.x * referenceSize.x, viewPos.y * referenceSize.y);
    }
}
