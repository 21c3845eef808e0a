/*
 * Moves a box back and forth along the x axis, reversing at walls, and pushes any player it hits
 * back behind it while playing a random bump sound. From the start, a randomly chosen looping clip
 * plays on the box's own AudioSource.
 */
using System;
using UnityEngine;

public class MovingBoxBehaviour : MonoBehaviour
{
    public float speed = 2;

    public int direction = 1;

    private float xCenter;

    public AudioSource bumpSoundEmitter;

    public AudioClip[] bumpSoundClips;

    public AudioClip[] loopClips;

    private int xCycle = 0;

    // Start is called before the first frame update
    void Start()
    {
        this.GetComponent<AudioSource>().clip = loopClips[UnityEngine.Random.Range(0, loopClips.Length)];
        this.GetComponent<AudioSource>().Play();

        xCycle = 1;
        this.xCenter = this.transform.position.x > 0 ? 4.75f : -4.75f;
    }

    // Update is called once per frame
    void Update()
    {
        // xCycle flips between 1 and -1 on each wall hit, and direction sets the starting sense;
        // with speed 2 the box covers 2 units per second.
        transform.position += new Vector3(speed * Time.deltaTime * xCycle * direction,0);
    }

    void OnCollisionEnter(Collision collision) {
        if(collision.transform.tag == "Player") {
            // Keeps the player's x and y but sets its z to 1.8 units below the box's z.
            collision.transform.position = new Vector3(collision.transform.position.x, collision.transform.position.y, this.transform.position.z - 1.8f);

            // Random.Range with integers excludes the upper bound, so any index drawn is valid; an
            // empty clip array makes this index fail.
            bumpSoundEmitter.clip = bumpSoundClips[UnityEngine.Random.Range(0,bumpSoundClips.Length)];
            bumpSoundEmitter.Play();
        }

        if(collision.transform.tag == "Wall") {
            xCycle *= -1;
            bumpSoundEmitter.clip = bumpSoundClips[UnityEngine.Random.Range(0,bumpSoundClips.Length)];
            bumpSoundEmitter.Play();

        }
    }
}
