/*
 * Runs one shooting-range match for a client. The client whose "isFirst" PlayerPref is above 0
 * spawns its shooter at z = -7.5 and waits about ten seconds for an opponent; if none joins it
 * creates a local bot copy and starts every client through a buffered RPC. The other client spawns
 * facing it at z = 7.5, closes the room and starts the countdown. After a three-second countdown
 * the target generators switch on, and the score table is rebuilt by RPC after each spawn or
 * departure.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Prototype
{
    public class TargetShootingManager : Photon.MonoBehaviour
    {
        public GameObject playerPrefab;
        public Camera playerCamera;
        public Text Countdown;
        public GameObject generators;
        public Button cancelButton;
        public AudioClip victoryClip, defeatClip, countdownClip;

        /// <summary>
        /// Holds the StartWithBot wait so OnPhotonPlayerConnected can stop it when an opponent
        /// joins; it stays null on the joining client.
        /// </summary>
        Coroutine startWithBot;

        [HideInInspector]
        public AudioSource announcer;

        private float timeToStart;

        public bool updateScores
        {
            get
            {
                return m_updateScores;
            }
            set
            {
                m_updateScores = value;
            }
        }

        private bool m_updateScores;

        /// <summary>
        /// Set in Awake; the last instance to wake replaces any earlier one.
        /// </summary>
        private static TargetShootingManager instance;
        public static TargetShootingManager Instance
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
            // StartShooting plays sounds through this source, so the camera must hold an
            // AudioSource among its children.
            announcer = playerCamera.GetComponentInChildren<AudioSource>();

            if (playerPrefab == null)
            {
            }
            else
            {
                GameObject player = null;
                if (PlayerPrefs.GetInt("isFirst") > 0)
                {
                    player = PhotonNetwork.Instantiate(playerPrefab.name, new Vector3(0, 0, -7.5f), Quaternion.identity, 0);
                    startWithBot = StartCoroutine(StartWithBot());
                }
                else
                {
                    player = PhotonNetwork.Instantiate(playerPrefab.name, new Vector3(0, 0, 7.5f), new Quaternion(0, 180, 0, 0), 0);
                    PhotonNetwork.room.IsOpen = false;
                    StartCoroutine("StartShooting");
                }
                player.GetComponent<ShooterManager>().playerCamera = playerCamera;
            }

            StartCoroutine(UpdateScoreTable());
        }


        /// <summary>
        /// Adds Time.deltaTime once per fixed-update step until 10 seconds have built up. The bot
        /// comes from plain Instantiate, so it exists only on this client. CallStartRPC then starts
        /// the countdown everywhere.
        /// </summary>
        private IEnumerator StartWithBot()
        {
            while (timeToStart < 10f)
            {
                timeToStart += Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }
            PhotonNetwork.room.IsOpen = false;
            Instantiate(playerPrefab, new Vector3(0, 0.15f, 7.5f), Quaternion.identity);
            StartCoroutine(UpdateScoreTable());
            CallStartRPC();
        }

        /// <summary>
        /// Only the waiting isFirst client has a StartWithBot handle; an arriving opponent cancels
        /// the bot and starts that client's countdown.
        /// </summary>
        private void OnPhotonPlayerConnected()
        {
            if (startWithBot != null)
            {
                StopCoroutine(startWithBot);
                StartCoroutine("StartShooting");
            }
        }

        void Update()
        {

        }

        /// <summary>
        /// Waits half a second, then asks every client to rebuild its table, but only while
        /// connected.
        /// </summary>
        public IEnumerator UpdateScoreTable()
        {
            yield return new WaitForSeconds(0.5f);
            if (PhotonNetwork.connected)
            {
                photonView.RPC("RPCUpdateScoreTable", PhotonTargets.All);
            }
        }

        [PunRPC]
        private void RPCUpdateScoreTable()
        {
            ResetScoreTable();
        }

        private void ResetScoreTable()
        {
            // Clears the five rows PName1 to PName5 and PKill1 to PKill5 and resets them to white
            // before WriteScoreTable refills them.
            for (int i = 1; i < 6; i++)
            {
                GameObject.Find("PName" + i).GetComponent<Text>().text = string.Empty;
                GameObject.Find("PKill" + i).GetComponent<Text>().text = string.Empty;
                GameObject.Find("PName" + i).GetComponent<Text>().color = Color.white;
                GameObject.Find("PKill" + i).GetComponent<Text>().color = Color.white;
            }
            WriteScoreTable();
        }

        private void WriteScoreTable()
        {
            GameObject[] Players;
            System.Collections.Generic.List<int> Score = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<string> Names = new System.Collections.Generic.List<string>();

            // Only objects tagged "Player" that carry a ShooterManager are scored.
            Players = GameObject.FindGameObjectsWithTag("Player");

            foreach (GameObject p in Players)
            {
                if (p.GetComponent<ShooterManager>())
                {
                    Score.Add(p.GetComponent<ShooterManager>().playerKills);
                    Names.Add(p.GetComponent<ShooterManager>().playerName);
                }
            }

            // Fills at most five rows: with two shooters the loop writes rows 1 and 2 as "name:"
            // and "kills / 10", and colours green the row whose object has the local PhotonView.
            for (int i = 1; i < Mathf.Clamp(Score.Count, 0, 5) + 1; i++)
            {
                GameObject.Find("PName" + i).GetComponent<Text>().text = Names[i - 1] + ":";
                GameObject.Find("PKill" + i).GetComponent<Text>().text = Score[i - 1] + " / 10";
                if (Players[i - 1].GetPhotonView().isMine)
                {
                    GameObject.Find("PName" + i).GetComponent<Text>().color = Color.green;
                    GameObject.Find("PKill" + i).GetComponent<Text>().color = Color.green;
                }
            }
        }

        void OnPhotonPlayerDisconnected()
        {
            StartCoroutine(UpdateScoreTable());
        }

        #region Mensagem de kill

        /// <summary>
        /// Sends "EnemyKilled" to the attacker's object through SendMessage; TargetBehaviour calls
        /// this on a hit.
        /// </summary>
        public static void KillMessage(Transform killer)
        {
            killer.SendMessage("EnemyKilled");
        }
        #endregion
        #region Start

        public void CallStartRPC()
        {
            // Buffered via the server, so a client that joins afterwards still receives the start
            // call.
            photonView.RPC("RPCStartShooting", PhotonTargets.AllBufferedViaServer);
        }

        [PunRPC]
        void RPCStartShooting()
        {
            StartCoroutine("StartShooting");
        }

        IEnumerator StartShooting()
        {
            announcer.clip = countdownClip;
            announcer.Play();
            cancelButton.gameObject.SetActive(false);
            float timer = Time.time;
            // The localized text component is switched off before raw countdown numbers are
            // written into the same Text.
            Countdown.GetComponent<Lean.Localization.LeanLocalizedTextArgs>().enabled = false;
            // Runs until three seconds have passed since the start time, showing the time left
            // with two decimals, such as "2.37".
            while (timer > Time.time - 3)
            {
                Countdown.text = string.Format("{0:0.00}", timer - Time.time + 3);
                yield return new WaitForFixedUpdate();
            }
            Countdown.transform.parent.gameObject.SetActive(false);
            generators.SetActive(true);
        }

        /// <summary>
        /// Sets lastSceneId to 2 so the menu spawns the player at its second position, then closes
        /// the room, disconnects and loads the menu scene.
        /// </summary>
        public void CancelWait()
        {
            StartMenuManager.lastSceneId = 2;
            PhotonNetwork.room.IsOpen = false;
            PhotonNetwork.Disconnect();
            SceneManager.LoadScene("NovoMenu");
        }

        #endregion
    }
}
