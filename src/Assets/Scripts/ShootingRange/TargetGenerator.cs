/*
 * Spawns the "target" network prefab at this object's transform at random intervals, but only on
 * the client whose "isFirst" PlayerPref is above 0.
 */
using UnityEngine;

public class TargetGenerator : Photon.MonoBehaviour {

    public GameObject target;
    public float maxInterval = 0.3f;
    public float minInterval = 0.75f;
    private float interval, timer;
    private bool isFirst = false;
    
    void Start ()
    {
        interval = Random.Range(minInterval, maxInterval);
        if (PlayerPrefs.GetInt("isFirst", 0) > 0)
        {
            isFirst = true;
        }
    }
	
	void Update ()
    {
        // The timer runs on every client, but only the isFirst client spawns, drawing a new
        // interval after each spawn.
        timer += Time.deltaTime;
       
        if (timer > interval && isFirst)
        {
            timer = 0;
            interval = Random.Range(minInterval, maxInterval);
            PhotonNetwork.Instantiate("target", transform.position, transform.rotation, 0);
        }
	}
}
