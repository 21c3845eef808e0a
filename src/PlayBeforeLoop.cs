/*
 * Plays the intro clip once, waits for its length, then switches to the loop clip and repeats it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PlayBeforeLoop : MonoBehaviour
{
    public AudioClip intro;
    public AudioClip loop;
    AudioSource source;

    void Start()
    {
        source = GetComponent<AudioSource>();
        StartCoroutine(PlaySounds());
    }

    void Update()
    {

    }

    IEnumerator PlaySounds()
    {
        source.clip = intro;
        source.Play();
        // Waiting for the clip's length in scaled time lets the loop start as the intro ends.
        yield return new WaitForSeconds(intro.length);
        source.clip = loop;
        source.loop = true;
        source.Play();
    }
}
