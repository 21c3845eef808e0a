/*
 * Starts a Photon race by spawning the local racer at one of two start positions. It then waits
 * for an opponent or falls back to a bot, and runs a shared countdown that destroys the obstacle.
 * The first player, marked by the "isFirst" preference and owning this view, starts a ten-second
 * wait coroutine. A joining player cancels that wait, and either path sends the buffered start
 * RPC.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Prototype {
  public class MinigameManager : Photon.MonoBehaviour {
    public GameObject playerPrefab;
    public Camera playerCamera;

    public GameObject obstacle;
    public Text Countdown;
    public Button cancelButton;

    public AudioClip victoryClip;
    public AudioClip defeatClip;
    public AudioClip countdownClip;
    [HideInInspector] public AudioSource announcer;

    private Coroutine startWithBot;
    private float timeToStart = 0;

    private static MinigameManager instance;
    public static MinigameManager Instance { get { return instance; } }

    void Awake() {
        instance = this;
    }

    private void Start() {
      // The announcer is the AudioSource on the camera's first child.
      announcer = playerCamera.transform.GetChild(0).GetComponent<AudioSource>();

      if(playerPrefab == null) {
        return;
      }

      GameObject player = null;

      // The first player spawns at x 4.5 and waits. Anyone else spawns at x -4.5 and closes the
      // room to further joins.
      if(PlayerPrefs.GetInt("isFirst") > 0 && photonView.isMine) {
        player = PhotonNetwork.Instantiate(this.playerPrefab.name, new Vector3(4.5f, 0, -97.5f), Quaternion.identity, 0);
        startWithBot = StartCoroutine(StartWithBot());
      }
      else {
        player = PhotonNetwork.Instantiate(this.playerPrefab.name, new Vector3(-4.5f, 0f, -97.5f), Quaternion.identity, 0);
        PhotonNetwork.room.IsOpen = false;
      }


      player.GetComponent<RacerManager>().playerCamera = playerCamera;
    }

    private IEnumerator StartWithBot() {
      // Accumulates frame time until about ten seconds have passed.
      while(timeToStart < 10) {
        timeToStart += Time.deltaTime;
        yield return new WaitForFixedUpdate();
      }

      PhotonNetwork.room.IsOpen = false;
      // Plain Instantiate, not PhotonNetwork.Instantiate, so the bot exists only on this client,
      // in the second start position.
      Instantiate(this.playerPrefab, new Vector3(-4.5f, 0, -97.5f), Quaternion.identity);
      CallStartRPC();
    }

    void Update() {
      if(Input.GetKeyDown("escape")) {
        Application.Quit();
      }
    }
    
    void OnPhotonPlayerDisconnected() {}

    void OnPhotonPlayerConnected() {
      if(startWithBot != null) {
        StopCoroutine(startWithBot);
        CallStartRPC();
      }
    }

    public void CallStartRPC() {
      // Buffered via the server so every client, including the sender and any later joiner, runs
      // RPCStartRace.
      photonView.RPC("RPCStartRace", PhotonTargets.AllBufferedViaServer);
    }

    [PunRPC]
    void RPCStartRace() {
        StartCoroutine("StartRace");
    }

    IEnumerator StartRace() {
      announcer.clip = countdownClip;
      announcer.Play();

      cancelButton.gameObject.SetActive(false);
      float timer = Time.time;
      // Disabled so the localisation component does not overwrite the countdown text.
      Countdown.GetComponent<Lean.Localization.LeanLocalizedTextArgs>().enabled = false;
		    
      while(timer > (Time.time - 3f)){
        // Shows remaining seconds with two decimals; 1.2 s after the start it shows 1.80.
        Countdown.text = string.Format("{0:0.00}",(timer - Time.time + 3f));
        yield return new WaitForFixedUpdate();
      }

      Countdown.transform.parent.gameObject.SetActive(false);
      Destroy(obstacle);
      playerCamera.GetComponent<AudioSource>().Play();
    }

    public void CancelWait() {
      StartMenuManager.lastSceneId = 2;
      PhotonNetwork.room.IsOpen = false;
      PhotonNetwork.Disconnect();
      SceneManager.LoadScene("NovoMenu");
    }
  }
}
