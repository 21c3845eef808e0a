/*
 * Builds one row of obstacles as children of this object from a single value x, and passes that
 * value on so other clients build the same static row. The client whose isFirst pref is set and
 * who owns the view draws x in Start and builds locally. OnPhotonSerializeView then sends x from
 * that writer, and each reader builds once from the first value it receives. generationType picks
 * static boxes chosen by x (type 1) or a pair of moving boxes (types 2 and 3).
 */
using UnityEngine;

public class ObstacleGenerator : Photon.MonoBehaviour, IPunObservable
{
    public GameObject[] box;
    public GameObject movingBox;
    /// <summary>
    /// 1 gives static boxes, 2 gives slower moving boxes and 3 gives faster ones; any other value
    /// builds nothing.
    /// </summary>
    public int generationType;
    /// <summary>
    /// Holds the value chosen in Start, which OnPhotonSerializeView sends to other clients.
    /// </summary>
    float x;

    /// <summary>
    /// Set after the first received value, so later serializations do not build the row again.
    /// </summary>
    bool initialized = false;

	void Start ()
    {
        // NetworkManager sets isFirst when this client created a room in mode 3 or 4. Only that
        // client, and only for its own view, picks the layout.
        if (PlayerPrefs.GetInt("isFirst") > 0 && photonView.isMine)
        {
            // Random.value lies between 0 and 1, so it falls into one of the type 1 bands.
            x = Random.value;
            GenerateObstacles(x);
        }
    }

    public void GenerateObstacles(float x)
    {
        //2 -> Moving obstacles
        //3 -> Moving obstacles with more speed
        GameObject temp;
        float speed = 0;
        switch (generationType)
        {
            case 1:
                // Bands of x choose mirrored pairs at ±4.75, ±1.7 or ±7.8, and the three lowest
                // bands place two pairs. The box index is the whole part of x·100 modulo the
                // prefab count, so x 0.85 with 3 prefabs uses box[1].
                if(x > 0.8f)
                {
                    int i1 = (int)(x * 100) % box.Length;
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(4.75f, 0, 0);
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(-4.75f, 0, 0);
                }
                else if(x > 0.6f)
                {
                    int i1 = (int)(x * 100) % box.Length;
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(1.7f, 0, 0);
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(-1.7f, 0, 0);
                }
                else if(x > 0.4f)
                {
                    int i1 = (int)(x * 100) % box.Length;
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(7.8f, 0, 0);
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(-7.8f, 0, 0);
                }
                else if(x > 0.266666f)
                {
                    int i1 = (int)(x * 100) % box.Length;
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(1.7f, 0, 0);
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(-1.7f, 0, 0);
                    // The second pair takes its prefab index from x·300 instead of x·100, so the
                    // two pairs can use different boxes.
                    i1 = (int)(x * 300) % box.Length;
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(4.75f, 0, 0);
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(-4.75f, 0, 0);
                }
                else if(x > 0.13333f)
                {
                    int i1 = (int)(x * 100) % box.Length;
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(1.7f, 0, 0);
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(-1.7f, 0, 0);
                    // With x 0.2 and 7 prefabs, the ±1.7 pair uses 20 % 7 = 6 and the ±7.8 pair
                    // uses 60 % 7 = 4.
                    i1 = (int)(x * 300) % box.Length;
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(7.8f, 0, 0);
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(-7.8f, 0, 0);
                }
                else
                {
                    int i1 = (int)(x * 100) % box.Length;
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(4.75f, 0, 0);
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(-4.75f, 0, 0);
                    i1 = (int)(x * 300) % box.Length;
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(7.8f, 0, 0);
                    temp = Instantiate(box[i1], this.transform);
                    temp.transform.localPosition = new Vector3(-7.8f, 0, 0);
                }
                break;
            case 2:
                // The speed comes from Random.Range, not from x. Both boxes share it and move in
                // opposite directions.
                speed = Random.Range(2f, 4f);

                temp = Instantiate(movingBox, this.transform);
                temp.transform.localPosition = new Vector3(4.75f, 0, 0);
                temp.GetComponent<MovingBoxBehaviour>().speed = speed;
                temp.GetComponent<MovingBoxBehaviour>().direction = 1;

                temp = Instantiate(movingBox, this.transform);
                temp.transform.localPosition = new Vector3(-4.75f, 0, 0);
                temp.GetComponent<MovingBoxBehaviour>().speed = speed;
                temp.GetComponent<MovingBoxBehaviour>().direction = -1;
                break;
            case 3:
                // Same as case 2, but the speed range is 4 to 8.
                speed = Random.Range(4f, 8f);

                temp = Instantiate(movingBox, this.transform);
                temp.transform.localPosition = new Vector3(4.75f, 0, 0);
                temp.GetComponent<MovingBoxBehaviour>().speed = speed;
                temp.GetComponent<MovingBoxBehaviour>().direction = 1;

                temp = Instantiate(movingBox, this.transform);
                temp.transform.localPosition = new Vector3(-4.75f, 0, 0);
                temp.GetComponent<MovingBoxBehaviour>().speed = speed;
                temp.GetComponent<MovingBoxBehaviour>().direction = -1;
                break;
        }
        
    }

    void Update ()
    {
		
	}

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // The writer sends x only while isFirst is set; a writer without it sends nothing.
            if (PlayerPrefs.GetInt("isFirst") > 0)
                stream.SendNext(x);
        }
        else
        {
            // Only the first received x is used.
            if (initialized)
                return;

            initialized = true;
            // This local x shadows the field, which stays unchanged on receiving clients.
            float x = (float)stream.ReceiveNext();
            GenerateObstacles(x);
        }
    }
}
