using UnityEngine;

/// <summary>
/// Plays the sound effects of buttons and games through this object's AudioSource; one in each scene that uses it.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;
    private AudioSource audioSource;

    private void Awake()
    {
        Instance = this;
        audioSource = GetComponent<AudioSource>();
    }

    public void PlayEffect(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }
}
