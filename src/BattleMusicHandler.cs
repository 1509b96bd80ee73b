/*
 * Plays random clips from the Resources folder Music/Battle one after another; PlaySong and
 * WaitForSongToEnd call each other, so the end of each song starts the next pick, which may repeat
 * the same song.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleMusicHandler : MonoBehaviour
{
    AudioClip[] songList;
    [SerializeField] private AudioSource soundSource;

    void Start()
    {
        songList = Resources.LoadAll<AudioClip>("Music/Battle");

        PlaySong();
    }

    public void PlaySong()
    {
        int realIndex = Random.Range(0, songList.Length);
        soundSource.clip = songList[realIndex];
        soundSource.Play();
        StartCoroutine(WaitForSongToEnd());
    }

    IEnumerator WaitForSongToEnd()
    {
        yield return new WaitForSeconds(soundSource.clip.length);
        PlaySong();
    }
}
