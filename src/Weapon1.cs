using UnityEngine;

/// <summary>
/// Component with no behaviour; only its presence on an object matters.
/// </summary>
public class Weapon1 : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
