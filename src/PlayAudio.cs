using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PlayAudio : MonoBehaviour
{
    AudioSource audio;
    public AudioClip[] tracks;

	// Use this for initialization
	void Start ()
    {
        audio = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void Play()
    {
        // The int overload excludes the max, so every index 0..Length-1 can be picked. An empty
        // tracks array throws.
        audio.clip = tracks[Random.Range(0, tracks.Length)];
        audio.Play();
    }
}
