/*
 * Sets up menu audio. At Start it creates one shared, non-looping 2D AudioSource for UI one-shots.
 * It gives the entry named menu_music its own source, scaled by the saved music volume, and
 * subscribes to the settings panel's music slider. Sounds are addressed by their index in the
 * sounds array, and music and click record the indices found for the two named entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioManagerMenu : MonoBehaviour
{
    public Sound[] sounds;
    public int music;
    public int click;
    private AudioSource UI_Sound;

    public void Play_UI_Sound(int num)
    {
        // PlayOneShot on the shared source lets several clicks overlap without cutting each other
        // off.
        UI_Sound.PlayOneShot(sounds[num].clip);
    }

    public void Play(int num)
    {
        sounds[num].source.Play();
    }

    private void onMusicVolumeChanged(float value)
    {
        // The slider value multiplies the entry's base volume instead of replacing it; base 0.5
        // with slider 0.8 gives 0.4.
        sounds[music].source.volume = sounds[music].volume * value;
    }

    public void setFXVolume(float value)
    {
        // Only the shared UI source changes; per-sound sources keep their own volume.
        UI_Sound.volume = value;
    }

    private void Start()
    {
        // Clears the global audio pause so sources in this scene can be heard.
        AudioListener.pause = false;

        // Requires Canvas/Panel_Settings_Menu/Slider_MusicVolume to exist when Start runs.
        GameObject.Find("Canvas").transform.Find("Panel_Settings_Menu").transform.Find("Slider_MusicVolume").GetComponent<Slider>().onValueChanged.AddListener(onMusicVolumeChanged);

        UI_Sound = gameObject.AddComponent<AudioSource>();

        // A spatialBlend of 0 makes UI sounds fully 2D, independent of the listener's position.
        UI_Sound.spatialBlend = 0;
        UI_Sound.loop = false;
        UI_Sound.playOnAwake = false;

        for (int i = 0; i < sounds.Length; i++)
        {

            var s = sounds[i];

            switch (s.name)
            {
                case "menu_music":
                    s.source = gameObject.AddComponent<AudioSource>();
                    // The starting music volume is the base volume times the saved value read from
                    // MenuPlayerPrefs on the Canvas.
                    s.source.volume = s.volume * GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().musicvolume_value;
                    music = i;
                    break;

                case "menu_click":
                    click = i;
                    // continue skips all the source setup below, so the click entry's source
                    // fields are left untouched.
                    continue;

                default:
                    break;
            }

            s.source.clip = s.clip;
            // Music volume was already scaled by the saved setting, so it is not overwritten here
            // with the raw base volume.
            if (s.name != "menu_music")
            {
                s.source.volume = s.volume;
            }
            s.source.pitch = s.pitch;
            s.source.loop = s.loop;
            s.source.playOnAwake = s.play_on_awake;
            s.source.spatialBlend = s.spatial_blend;
            s.source.maxDistance = s.maxDistance;
            s.source.rolloffMode = AudioRolloffMode.Linear;
        }
    }
}
