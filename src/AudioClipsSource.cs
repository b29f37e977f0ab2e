/*
 * Holds the UI sound clips that other scripts play through the static Instance, which the first
 * copy to run Awake claims.
 */
using UnityEngine;

public class AudioClipsSource : MonoBehaviour
{
    public static AudioClipsSource Instance;

    [Header("Music Clips")]

    public AudioClip bottonCircle;
    public AudioClip chipsClick;
    public AudioClip clearButtonClip;
    public AudioClip exitLoginButtonClip;
    public AudioClip openGameButtonClip;
    public AudioClip myAccountClip;
    public AudioClip prevDoubleButtonClip;
    public AudioClip spinStopClip;
    public AudioClip spinWheelClip;
    public AudioClip tickClip;



    private void Awake()
    {
        // Only the first Awake sets Instance, so a later copy leaves it pointing at the earlier
        // one.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
