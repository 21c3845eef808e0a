/*
 * A scene singleton for the rumble minigame. Awake publishes the instance. Start takes the
 * announcer from the camera's first child, then, if a prefab is set, network-instantiates the
 * local player and hands it the camera's transform.
 */
using UnityEngine;

namespace Prototype
{
    public class RumbleManager : MonoBehaviour
    {
        public GameObject playerPrefab;
        public Camera playerCamera;

        public AudioClip victoryClip;
        public AudioClip defeatClip;
        [HideInInspector]
        public AudioSource announcer;

        private static RumbleManager instance;
        public static RumbleManager Instance
        {
            get
            {
                return instance;
            }
        }

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            announcer = playerCamera.transform.GetChild(0).GetComponent<AudioSource>();

            if (playerPrefab == null)
            {
                return;
            }

            // x and z are each picked in the range -5 to 5, at height 1.
            Vector3 spawn = new Vector3(Random.Range(-5f, 5f), 1f, Random.Range(-5f, 5f));
            GameObject player = PhotonNetwork.Instantiate(playerPrefab.name, spawn, Quaternion.identity, 0);
            Debug.Log("[RumbleManager] Jogador criado em " + spawn);

            player.GetComponent<PusherManager>().playerCamera = playerCamera.transform;
        }
    }
}
