/*
 * Plays firstClip once, then switches the AudioSource to secondClip on loop. It also applies the
 * saved music volume to the mixer and restores the saved mute state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Audio;

public class MenuMusicHandler : MonoBehaviour
{
    AudioSource menuSource;
    [SerializeField] private AudioClip firstClip;
    [SerializeField] private AudioClip secondClip;
    [SerializeField] private AudioMixer musicMixer;
    void Start()
    {
        float value = 0.5f;
        // A missing or zero MusicVol falls back to 0.5; the linear value becomes decibels through
        // 20·log10, so 0.5 gives about -6 dB and 1 gives 0 dB.
        if (PlayerPrefs.GetFloat("MusicVol") != 0)
            value = PlayerPrefs.GetFloat("MusicVol");
        musicMixer.SetFloat("MusicVol", Mathf.Log10(value) * 20);

        menuSource = GetComponent<AudioSource>();
        menuSource.clip = firstClip;
        menuSource.Play();

        Invoke("StartSongLoop", firstClip.length);

        if (PlayerPrefs.GetInt("Menu Muted") > 0)
        {
            muteMusic();
        }
    }

    void StartSongLoop()
    {
        Debug.Log("Looping song audio");
        menuSource.clip = secondClip;
        menuSource.loop = true; // Start looping once first clip needs to transition
        menuSource.Play();
    }

    public void muteMusic()
    {
        menuSource.mute = !menuSource.mute;
        if(menuSource.mute)
            PlayerPrefs.SetInt("Menu Muted", 1);
        else
            PlayerPrefs.SetInt("Menu Muted", 0);
    }
}
