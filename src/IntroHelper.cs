/*
 * Plays a chosen clip from the list through this GameObject's AudioSource, which Awake caches
 * first.
 */
using System.Collections.Generic;
using UnityEngine;

public class IntroHelper : MonoBehaviour
{
    AudioSource _audioSource;

    public List<AudioClip> clips = new List<AudioClip>();

    void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
    }

    private void PlaySound(int index)
    {
        // Index must lie within clips.
        _audioSource.clip = clips[index];
        _audioSource.Play();
    }
}
