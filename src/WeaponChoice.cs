using UnityEngine;
using Prototype;

public class WeaponChoice : MonoBehaviour
{
    public int weaponId;
    // Use this for initialization
    void Start()
    {
            
    } // Start

    // Update is called once per frame
    void Update()
    {

    } // Update

    void OnTriggerEnter(Collider other)
    {
        // Fires for any collider entering; weaponId is cast without a range check and saved on
        // every entry.
        BackendFacade.Instance.inventoryManager.WeaponId = (PlayerManagerBase.WeaponType) weaponId;
        BackendFacade.Instance.inventoryManager.Save();
    }
} // class WeaponChoice
