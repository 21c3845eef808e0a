/*
 * Connects to Photon, picks a lobby from the static game mode and the current ping, and then joins
 * or creates a room sized for that mode. Photon callbacks drive the flow in order.
 * OnConnectedToMaster joins the lobby, OnJoinedLobby tries an existing room, the failure callbacks
 * create one, and OnJoinedRoom has the master client load the mode's scene. A coroutine started in
 * Start returns the player to the login scene if no room is joined in about 20 seconds. The
 * isFirst player pref is cleared on joining a lobby and set to 1 when this client creates a room
 * in mode 3 or 4; ObstacleGenerator reads it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Prototype
{
    public class NetworkManager : Photon.MonoBehaviour
    {
        [Range(4, 20)]
        public byte roomSize = 5;

        private Coroutine timeoutCounter;

        /// <summary>
        /// Every callback below reads this to pick the lobby name, room size and scene. Values 1 to
        /// 5 are handled, and it must hold the wanted mode before the master server connection
        /// completes.
        /// </summary>
        public static int gameMode = 1;

        // Use this for initialization
        void Start()
        {
            // The lobby is joined by hand in OnConnectedToMaster so its name can depend on mode
            // and ping.
            PhotonNetwork.autoJoinLobby = false;

            // Lets the master client's PhotonNetwork.LoadLevel in OnJoinedRoom pull every other
            // client in the room into the same scene.
            PhotonNetwork.automaticallySyncScene = true;

            PhotonNetwork.ConnectUsingSettings("0.1");
            // The handle is kept so OnJoinedRoom can stop this exact coroutine once a room is
            // reached.
            timeoutCounter = StartCoroutine(TimeoutCounter());
        }

        void Update()
        {
            // Escape or the middle mouse button quits the application.
            if (Input.GetKeyDown("escape") || Input.GetMouseButtonDown(2))
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// Adds frame time after each fixed-update wait until roughly 20 seconds have passed. If
        /// OnJoinedRoom has not stopped it by then, it sets the tip text and loads the login scene.
        /// </summary>
        IEnumerator TimeoutCounter()
        {
            float t = 0;

            while (t < 20f)
            {
                t += Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }

            TipGenerator.previousText = "Conexão perdida, tentando se reconectar";
            SceneManager.LoadScene("login");
        }

        void OnConnectedToMaster()
        {
            Debug.Log("Connected to server: " + PhotonNetwork.PhotonServerSettings.name);

            TypedLobby targetLobby = null;

            // The ping splits players into two pools, so players of similar latency share a lobby;
            // for example 150 ms gives "under180" and 180 ms gives "over180".
            int ping = PhotonNetwork.GetPing();

            string pingLabel = string.Empty;

            if(ping < 180)
            {
                pingLabel = "under180";
            } else
            {
                pingLabel = "over180";
            }

            switch (NetworkManager.gameMode)
            {
                case 1:
                    // Lobby names carry the app version, so builds with different versions never
                    // meet. Mode 1 with a 150 ms ping joins "classic_mode_", then the version,
                    // then "_under180".
                    targetLobby = new TypedLobby("classic_mode_" + Application.version + "_" + pingLabel, LobbyType.SqlLobby);
                    break;

                case 2:
                    targetLobby = new TypedLobby("hardcore_mode_" + Application.version + "_" + pingLabel, LobbyType.SqlLobby);
                    break;

                case 3:
                    // Monkey race leaves out the ping label, so all its players on one version
                    // share one lobby.
                    targetLobby = new TypedLobby("monkey_race_" + Application.version, LobbyType.SqlLobby);
                    break;
                case 4:
                    targetLobby = new TypedLobby("target_shooting_" + Application.version + "_" + pingLabel, LobbyType.SqlLobby);
                    break;
                case 5:
                    targetLobby = new TypedLobby("monkey_rumble_" + Application.version + "_" + pingLabel, LobbyType.SqlLobby);
                    break;
            }

            Debug.Log(targetLobby.Name);

            PlayerManager.inGame = true;

            PhotonNetwork.JoinLobby(targetLobby);
        }

        void OnJoinedLobby()
        {
            // Lowers both the send rate and the serialize rate to 5 per second for this session.
            PhotonNetwork.sendRate = 5;
            PhotonNetwork.sendRateOnSerialize = 5;

            PlayerPrefs.SetInt("isFirst", 0);

            // A room holding exactly one player is preferred, so a waiting player gets paired
            // first. Otherwise Photon picks a random room, and a failure there leads to
            // OnPhotonRandomJoinFailed.
            foreach (RoomInfo room in PhotonNetwork.GetRoomList())
            {
                if(room.PlayerCount == 1)
                {
                    PhotonNetwork.JoinRoom(room.Name);
                    return;
                }
            }

            PhotonNetwork.JoinRandomRoom();
        }

        /// <summary>
        /// Creates an unnamed room so the server assigns the name. Sizes are 5 for modes 1 and 2, 2
        /// for modes 3 and 4, and 4 for mode 5; modes 3 and 4 also mark this client as the first
        /// player.
        /// </summary>
        void OnPhotonRandomJoinFailed()
        {
            switch (NetworkManager.gameMode)
            {
                case 1:
                    RoomOptions options1 = new RoomOptions();
                    options1.MaxPlayers = 5;
                    PhotonNetwork.CreateRoom(null, options1, null);
                    break;

                case 2:
                    RoomOptions options2 = new RoomOptions();
                    options2.MaxPlayers = 5;
                    PhotonNetwork.CreateRoom(null, options2, null);
                    break;

                case 3:
                    RoomOptions options3 = new RoomOptions();
                    options3.MaxPlayers = 2;
                    PhotonNetwork.CreateRoom(null, options3, null);
                    PlayerPrefs.SetInt("isFirst", 1);
                    break;

                case 4:
                    RoomOptions options4 = new RoomOptions();
                    options4.MaxPlayers = 2;
                    PhotonNetwork.CreateRoom(null, options4, null);
                    PlayerPrefs.SetInt("isFirst", 1);
                    break;

                case 5:
                    RoomOptions options5 = new RoomOptions();
                    options5.MaxPlayers = 4;
                    PhotonNetwork.CreateRoom(null, options5, null);
                    break;
            }
        }

        /// <summary>
        /// Repeats the same creation as OnPhotonRandomJoinFailed, so a failed create is retried
        /// with the same options for the mode.
        /// </summary>
        void OnPhotonCreateRoomFailed()
        {
            switch (NetworkManager.gameMode)
            {
                case 1:
                    RoomOptions options1 = new RoomOptions();
                    options1.MaxPlayers = 5;
                    PhotonNetwork.CreateRoom(null, options1, null);
                    break;

                case 2:
                    RoomOptions options2 = new RoomOptions();
                    options2.MaxPlayers = 5;
                    PhotonNetwork.CreateRoom(null, options2, null);
                    break;

                case 3:
                    RoomOptions options3 = new RoomOptions();
                    options3.MaxPlayers = 2;
                    PhotonNetwork.CreateRoom(null, options3, null);
                    PlayerPrefs.SetInt("isFirst", 1);
                    break;

                case 4:
                    RoomOptions options4 = new RoomOptions();
                    options4.MaxPlayers = 2;
                    PhotonNetwork.CreateRoom(null, options4, null);
                    PlayerPrefs.SetInt("isFirst", 1);
                    break;

                case 5:
                    RoomOptions options5 = new RoomOptions();
                    options5.MaxPlayers = 4;
                    PhotonNetwork.CreateRoom(null, options5, null);
                    break;
            }
        }

        void OnJoinedRoom()
        {
            // Stops the timeout so the login scene is not loaded after a successful join.
            StopCoroutine(timeoutCounter);

            // Only the master client loads a level; the other clients follow through
            // automaticallySyncScene.
            if(!PhotonNetwork.isMasterClient)
            {
                return;
            }

            switch (NetworkManager.gameMode)
            {
                case 3:
                    PhotonNetwork.LoadLevel("MonkeyRace");
                    break;

                case 4:
                    PhotonNetwork.LoadLevel("TargetShootingMerkel");
                    break;

                case 5:
                    PhotonNetwork.LoadLevel("MonkeyRumble");
                    break;

                // Modes 1 and 2, and any other value, load scene "05".
                default:
                    PhotonNetwork.LoadLevel("05");
                    break;
            }
        }
    }
}
