using UnityEngine;

public class ModelAssociation : MonoBehaviour
{
    public int modelRequired;
    /// <summary>
    /// Read when a body is assembled and used as the neck item's local Z offset.
    /// </summary>
    public float neckAdjust;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
