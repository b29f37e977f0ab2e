/*
 * Every frame sets this RectTransform's x scale to the screen width divided by
 * originalScreenWidth, leaving y and z unchanged.
 */
using UnityEngine;

public class UIScaler : MonoBehaviour
{
    public float originalScreenWidth = 2560f; // The original width of your game UI
    private RectTransform rectTransform;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        ScaleUIElement();
    }

    void ScaleUIElement()
    {
        // Float division: a 1280-pixel-wide screen with the default 2560 gives 0.5.
        float scale = Screen.width / originalScreenWidth;
        Vector3 newScale = rectTransform.localScale;
        newScale.x = scale;
        rectTransform.localScale = newScale;
    }
}
