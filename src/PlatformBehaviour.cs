/*
 * Lowers the arena by increment when any collider enters this trigger, and raises it back when one
 * leaves. Each move takes about 0.1 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlatformBehaviour : MonoBehaviour
{
    public Transform arena;
    public float increment;
    Vector3 originalPos;

    Vector3 smoothVelocity = Vector3.zero;

    // Use this for initialization
    void Start()
    {
        // Captured once; both moves are measured from this rest position.
        originalPos = arena.transform.position;
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider other)
    {
        StartCoroutine(MoveDown());
    }

    void OnTriggerExit(Collider other)
    {
        StartCoroutine(MoveUp());
    }

    IEnumerator MoveUp()
    {
        float t = 0;
        while(t <= 0.1f)
        {
            // t·10 maps 0 to 0.1 seconds onto the full lerp; for example, t of 0.05 puts the arena
            // halfway up.
            arena.position = Vector3.Lerp(originalPos - new Vector3(0, increment, 0), originalPos, t * 10f);
            yield return new WaitForFixedUpdate();
            t += Time.deltaTime;
        }
    }

    IEnumerator MoveDown()
    {
        float t = 0;
        while (t <= 0.1f)
        {
            arena.position = Vector3.Lerp(originalPos, originalPos - new Vector3(0, increment, 0), t * 10f);
            yield return new WaitForFixedUpdate();
            t += Time.deltaTime;
        }
    }
}
