using UnityEngine;

/// <summary>
/// Plays the background music on the stage camera's AudioSource. The music and effect switches
/// are kept in PlayerPrefs, so they survive a restart.
/// </summary>
public static class SoundManager
{
    const string BackGroundKey = "music";
    const string EffectKey = "sound";

    public static AudioSource AudioSource { get; set; }

    public static void Init()
    {
        AudioSource.loop = true;
        AudioSource.mute = !BackGroundEnable;
    }

    public static void PlayMusic(string path)
    {
        AudioSource.clip = Resources.Load<AudioClip>(path);
        AudioSource.Play();
    }

    public static bool BackGroundEnable
    {
        get { return PlayerPrefs.GetInt(BackGroundKey, 1) == 1; }
        set
        {
            PlayerPrefs.SetInt(BackGroundKey, value ? 1 : 0);
            AudioSource.mute = !value;
        }
    }

    public static bool EffectEnable
    {
        get { return PlayerPrefs.GetInt(EffectKey, 1) == 1; }
        set { PlayerPrefs.SetInt(EffectKey, value ? 1 : 0); }
    }
}
