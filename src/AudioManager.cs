using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the clips of its list at a point in the world.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    public List<AudioClip> Clips = new List<AudioClip>();
    public AudioSource Source;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Moves the source to position and plays clip index there, cutting off the clip it was
    /// playing.
    /// </summary>
    public void PlayClip(int index, Vector3 position)
    {
        Source.transform.position = position;
        Source.clip = Clips[index];
        Source.Play();
    }
}
