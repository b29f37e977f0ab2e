/*
 * Fits this RectTransform to the device's safe area once in Awake by turning Screen.safeArea from
 * pixels into 0..1 anchors.
 */
using UnityEngine;

public class SafeArea : MonoBehaviour
{
    RectTransform rectTransform;
    Rect safeArea;
    Vector2 minAnchor;
    Vector2 maxAnchor;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        safeArea = Screen.safeArea;
        minAnchor = safeArea.position;
        maxAnchor = minAnchor + safeArea.size;

        // Pixel-to-anchor conversion: on a 2400-wide screen, a safe area starting at x=120 and
        // 2160 wide gives anchors 0.05 and 0.95.
        minAnchor.x /= Screen.width;
        minAnchor.y /= Screen.height;
        maxAnchor.x /= Screen.width;
        maxAnchor.y /= Screen.height;

        rectTransform.anchorMin = minAnchor;
        rectTransform.anchorMax = maxAnchor;
    }
}
