using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loops the sprite frames at 0.1 s each for as long as the object lives.
/// </summary>
public class GifPlayer : MonoBehaviour
{
    [SerializeField] private Image img;
    [SerializeField] private List<Sprite> gifFrames = new List<Sprite>();

    IEnumerator PlayGif()
    {
        // With no frames there is nothing to show, so the coroutine ends instead of spinning.
        while (gifFrames.Count > 0)
        {
            for (int i = 0; i < gifFrames.Count; i++)
            {
                img.sprite = gifFrames[i];
                yield return new WaitForSeconds(.1f);
            }
        }
    }

    void Start()
    {
        // Overwrites the serialized image with this object's own Image component.
        img = GetComponent<Image>();
        StartCoroutine("PlayGif");
    }
}
