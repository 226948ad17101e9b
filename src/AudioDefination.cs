using UnityEngine;

/// <summary>
/// The sound of the object it sits on, played once when PlayAudioClip is called.
/// </summary>
public class AudioDefination : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip audioClip;

    public void PlayAudioClip()
    {
        audioSource?.PlayOneShot(audioClip);
    }
}
