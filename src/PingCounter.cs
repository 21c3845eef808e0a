using UnityEngine;
using UnityEngine.UI;

namespace Prototype
{
    public class PingCounter : MonoBehaviour
    {
        Text uiText;

        // Use this for initialization
        void Start()
        {
            uiText = GetComponent<Text>();
        }

        // Update is called once per frame
        void Update()
        {
            // Every frame this shows Photon's current ping in milliseconds. It needs a Text on
            // this object, or uiText stays null.
            uiText.text = PhotonNetwork.GetPing() + "ms";
        }
    }
}
