/*
 * Serializable settings for one sound: clip and file name, volume, pitch, spatial blend, range,
 * loop and awake flags, plus its runtime AudioSource.
 */
using UnityEngine.Audio;
using UnityEngine;

[System.Serializable]
public class Sound
{
    public string name;
    public string filename;
    public AudioClip clip;

    [Range(0f, 1f)]
    public float volume;
    [Range(.1f, 3f)]
    public float pitch;
    [Range(0f, 1f)]
    public float spatial_blend;
    [Range(0f, 3000f)]
    public float maxDistance;

    public bool loop;
    public bool play_on_awake;

    [HideInInspector]
    public AudioSource source;

    public string Set_To_Gameobject;
}
