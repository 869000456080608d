/*
 * Keeps one music source and one sound source alive across scene loads as a single shared
 * instance. The first AudioManager to wake claims Instance, and later ones destroy their own
 * object. A music change remembers the previous clip so MusicBack can return to it, and both mute
 * flags can be set and read back.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance = null;

    public AudioSource MusicSource;
    public AudioSource SoundSource;
    public AudioClip InvOpen;
    public AudioClip Roll;
    public AudioClip UseItem;

    private AudioClip PrevMusic;

    void Awake()
    {
        if (Instance != null)
        {
            DestroyImmediate(this.gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(this);
        }
    }

    public void PlaySound(AudioClip clip)
    {
        SoundSource.PlayOneShot(clip);
    }

    public void SetMusic(AudioClip clip)
    {
        // Asking for the clip already playing neither restarts it nor overwrites PrevMusic, so
        // MusicBack still returns to the earlier track.
        if (MusicSource.clip != clip)
        {
            PrevMusic = MusicSource.clip;
            MusicSource.clip = clip;
            MusicSource.Play();
        }
    }

    public void MusicBack()
    {
        SetMusic(PrevMusic);
    }

    public void SetSound(bool isOn)
    {
        SoundSource.mute = !isOn;
    }

    public void SetMusic(bool isOn)
    {
        MusicSource.mute = !isOn;
    }

    public void GetMute(out bool isSoundMuted, out bool isMusicMuted)
    {
        isSoundMuted = SoundSource.mute;
        isMusicMuted = MusicSource.mute;
    }

    public void InvOpenSound()
    {
        PlaySound(InvOpen);
    }

    public void RollSound()
    {
        PlaySound(Roll);
    }

    public void UseItemSound()
    {
        PlaySound(UseItem);
    }
}
