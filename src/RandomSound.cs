/*
 * Plays one clip picked at random from soundList on soundSource each time PlaySound is called.
 */
using UnityEngine;

public class RandomSound : MonoBehaviour
{
    [SerializeField] private AudioClip[] soundList;
    [SerializeField] private AudioSource soundSource;
    public void PlaySound()
    {
        int realIndex = Random.Range(0, soundList.Length);
        soundSource.clip = soundList[realIndex];
        soundSource.Play();
    }
}
