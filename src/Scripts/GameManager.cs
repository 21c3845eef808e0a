/*
 * Runs a match scene in one of three modes fixed in Awake: offline with pooled bots, a
 * single-player tutorial, or an online Photon room. Start sets up the tutorial player or shows the
 * weapon randomizer, and StartGame then spawns the local player once with the chosen weapon.
 * Update drives the current mode: it adds offline bots on a timer, ends the tutorial, or watches
 * the connection and adds networked bots to a nearly empty room. UpdateScoreTable rebuilds the
 * score rows on every client, sorting players by brains.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Prototype
{
	public class GameManager : Photon.MonoBehaviour 
	{
		#region Public Variables

		/// <summary>
		/// The prefabs so we know what to instantiate.
		/// </summary>
		public GameObject playerPrefab, botPrefab, botPool;

		/// <summary>
		/// StickRig is hidden in Awake, shown when the tutorial or a match starts, and hidden again
		/// when the player dies.
		/// </summary>
		public GameObject StickRig, tutorialObjects, tutorialPanel, ratePanel, emojiButton;

		public Transform killPanelContainer;

		/// <summary>
		/// Rows 0 to 4 show the top five ranks, and row 5 shows the local player with its rank.
		/// </summary>
		public Transform[] scorePanel;

		/// <summary>The player's camera.</summary>
		public Camera playerCamera;

		/// <summary>The weapon randomizer.</summary>
		public GameObject weaponRandomizer;

		public GameObject freeBrains;

		public Sprite waterHUD,gloveHUD,fireHUD;

		/// <summary>
		/// These mode flags are set once in Awake; initialized becomes true in StartGame and stops
		/// a second player from being spawned.
		/// </summary>
		private bool isOffline = false, isTutorial = false, initialized = false;
		private float offlineTimer = 0;
		/// <summary>
		/// These change only in the offline branch of Update, where botAmount caps pooled bots at
		/// 9; the online census uses a local variable of the same name.
		/// </summary>
		public int botCount = 0, botAmount = 0;
		public GameObject pingText;

		/// <summary>
		/// Counts the seconds the online connection has not been ready; after more than 1 second
		/// the client disconnects and returns to login.
		/// </summary>
		private float timeoutTime = 0f;

		private PlayerManager myPlayer;


		#endregion

		#region Private Variables

		/// <summary>
		/// Set in each Awake, so Instance returns the most recent GameManager, and null before any
		/// Awake has run.
		/// </summary>
		private static GameManager instance;

		#endregion

		/// <summary>
		/// Counts the seconds since the last online census of players and bots, which runs every 5
		/// seconds.
		/// </summary>
		private float onlineTimerCheck = 0;

		private bool m_updateScores = false;

		/// <summary>
		/// Gets or sets the update scores.
		/// </summary>
		/// <value>The update scores.</value>
		public bool updateScores {
			get {
				return m_updateScores;
			}
			set {
				m_updateScores = value;
			}
		}

		public static GameManager Instance {
			get {
				return instance;
			}
		}

		void Awake()
		{
			// Set the instance
			instance = this;

			StickRig.SetActive(false);

			// If we are offline, we don't need to use PhotonNetwork
			if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
				isOffline = true;

			// If we are in singleplayer tutorial, so we need to create a new tutorial instance
			if (PlayerManager.onTutorial)
				isTutorial = true;
		}
	

		void OnDisconnectedFromServer(NetworkDisconnection info)
		{
			SceneManager.LoadScene("login");
		}

		// Use this for initialization
		void Start()
		{
			Vector3 v_center = new Vector3(0, 0, 15);

			if (isTutorial)
			{
				Debug.Log("player on Tutorial");

				// The tutorial hides the whole score board by switching off the parent of the
				// first row.
				scorePanel[0].parent.gameObject.SetActive(false);
				emojiButton.SetActive(false);

				StickRig.SetActive(true);
				tutorialObjects.SetActive(true);
				tutorialPanel.SetActive(true);

				var player = Instantiate(playerPrefab, v_center, Quaternion.identity);

				myPlayer = player.GetComponent<PlayerManager>();
				myPlayer.playerCamera = playerCamera;
				myPlayer.killPanelContainer = killPanelContainer;

				StartCoroutine(UpdateScoreTable());
			}
			else
			{
				// In a match nothing spawns yet; the player is created when StartGame is called
				// with a weapon.
				weaponRandomizer.SetActive(true);

				StartCoroutine(UpdateScoreTable());
			}
		}

		public void CallForEmoji(int emojiId)
		{
			// Offline, the emoji coroutine runs only on the local player; online, an RPC shows it
			// on every client. In both cases a request is ignored while the emoji container is
			// still active.
			if (myPlayer != null) {
				if (isOffline) {
					if (!myPlayer.emojiContainer.activeSelf) {
						myPlayer.StartCoroutine ("ShowEmoji", emojiId);
					}
				} else {
					if (!myPlayer.emojiContainer.activeSelf) {
						myPlayer.photonView.RPC ("RPCShowEmoji", PhotonTargets.All, emojiId);
					}
				}
            }
        }

       
        public void EnableEmojiButton(float time)
        {
            StartCoroutine(EnableAfterSeconds(time));
        }


        IEnumerator EnableAfterSeconds(float time)
        {
            yield return new WaitForSeconds(time);
            emojiButton.SetActive(true);
        }

		void Update()
		{
			// Offline, bots are drawn from the pool one per frame until 4 exist, then one after
			// every 6 seconds, up to 9 in total. Each new bot's RespawnPlayer coroutine starts
			// with 0, and the score table is refreshed.
			if (isOffline && !isTutorial) {
				offlineTimer += Time.deltaTime;

				if (BotPool.Instance) {
					if (offlineTimer > 6f || botAmount < 4) {
						if (botAmount < 9) {
							var bot = BotPool.Instance.PoolInstantiate ();

							offlineTimer = 0f;
							botCount++;
							botAmount++;

							bot.StartCoroutine ("RespawnPlayer", 0);
							StartCoroutine (UpdateScoreTable ());

						}
					}
				}
			} else if (isTutorial) {
				// A tutorial status above 4 marks the tutorial as done in preferences, turns off
				// tutorial mode, shows a closing message in Portuguese or English, and loads the
				// arena.
				if (PlayerManager.tutorialStatus > 4) {
					PlayerPrefs.SetInt ("doneTutorial", 1);
					PlayerManager.onTutorial = false;
					NetworkManager.gameMode = 1;

					if (Lean.Localization.LeanLocalization.CurrentLanguage == "Portuguese") {
						tutorialPanel.GetComponentInChildren<Text> ().text = "Você está pronto! Vamos começar!";
					} else {
						tutorialPanel.GetComponentInChildren<Text> ().text = "You're ready! Let us begin!";
					}

					StartCoroutine (LoadArena ());
				}
			} else {
				//Online Logged in
				if (!PhotonNetwork.connectedAndReady)	{
					Debug.LogError("Losing connection to the room");

					// The timer resets as soon as the connection is ready again, so only a drop
					// lasting more than 1 second leads back to login.
					timeoutTime += Time.deltaTime;

					if (timeoutTime > 1f) {
						PhotonNetwork.Disconnect ();

						SceneManager.LoadScene ("login");
					}
				} 
				else 
				{
					timeoutTime = 0f;
				}

				onlineTimerCheck += Time.deltaTime;

				// Every 5 seconds after StartGame, all PlayerManagers are counted: humans, noting
				// whether one belongs to this client, and living bots. Dead bots are removed from
				// the network, by the master client only.
				if(onlineTimerCheck > 5f && initialized){
					int playerCount = 0;
					int botCount = 0;
					bool isInRoom = false;

					foreach(PlayerManager _pm in FindObjectsOfType(typeof(PlayerManager))){
						if (!_pm.isBot)
						{
							playerCount++;
							if (_pm.photonView.isMine)
							{
								isInRoom = true;
							}
						}else if(_pm.alive){
							botCount++;
						}else{
							if(PhotonNetwork.isMasterClient) {
								PhotonNetwork.Destroy(_pm.photonView);
							}
						}
					}

					// With at most one human, fewer than 2 living bots and this client's player
					// present, one networked bot is spawned at a random point using the same
					// quadrant rule as StartGame. It is flagged as a bot, set up, and stripped of
					// its LocalActionController.
					if (playerCount <= 1 && botCount < 2 && isInRoom)
					{
						float rand = UnityEngine.Random.value;
						bool randX = false;
						bool randZ = false;

						randX = rand <= 0.5f;
						randZ = rand >= 0.25f && rand <= 0.75f;

						float randomPosX = UnityEngine.Random.Range(0f,35f);
						float randomPosZ = UnityEngine.Random.Range(0f,35f);
						if(randomPosX < 15 && randomPosZ < 15)
						{
							if(UnityEngine.Random.value > 0.5f){
								randomPosX= UnityEngine.Random.Range(15f,35f);
							}else{
								randomPosZ= UnityEngine.Random.Range(15f,35f);
							}
						}

						var v_center = new Vector3(randomPosX*(randX? 1 : -1), 0, randomPosZ*(randZ? 1 : -1));

						var bot = PhotonNetwork.Instantiate(playerPrefab.name, v_center, Quaternion.identity, 0);
						bot.GetComponent<PlayerManager>().isBot = true;
						bot.GetComponent<PlayerManager>().BotSetup();

						Destroy(bot.GetComponent<LocalActionController>());
					}

					onlineTimerCheck = 0f;
				}
			}

			if(Input.GetKeyDown("escape")) Application.Quit ();
		}

		public void StartGame (int weapon){
			// Runs once; later calls are ignored because initialized stays true.
			if (!initialized) {

				weaponRandomizer.SetActive (false);

				StickRig.SetActive(true);

				if (isOffline) {
					// The random value picks the quadrant (below 0.25 gives +X -Z, up to 0.5 gives
					// +X +Z, up to 0.75 gives -X +Z, above that gives -X -Z). Both distances run
					// from 0 to 35, and one is pushed to 15 or more if both fall below 15, which
					// keeps spawns out of the square around the centre.
					float rand = UnityEngine.Random.value;
					bool randX = false;
					bool randZ = false;

					randX = rand <= 0.5f;
					randZ = rand >= 0.25f && rand <= 0.75f;

					float randomPosX = UnityEngine.Random.Range (0f, 35f);
					float randomPosZ = UnityEngine.Random.Range (0f, 35f);
					if (randomPosX < 15 && randomPosZ < 15) {
						if (UnityEngine.Random.value > 0.5f) {
							randomPosX = UnityEngine.Random.Range (15f, 35f);
						} else {
							randomPosZ = UnityEngine.Random.Range (15f, 35f);
						}
					}

					var v_center = new Vector3 (randomPosX * (randX ? 1 : -1), 0, randomPosZ * (randZ ? 1 : -1));

					var player = Instantiate (playerPrefab, v_center, Quaternion.identity);

					myPlayer = player.GetComponent<PlayerManager> ();
					// Offline, the weapon is set through WeaponChange; the online branch assigns
					// currentWeapon directly.
					myPlayer.WeaponChange ((PlayerManagerBase.WeaponType)weapon);
					myPlayer.playerCamera = playerCamera;
					myPlayer.killPanelContainer = killPanelContainer;

					botPool.SetActive (true);
				} else {
					pingText.GetComponent<PingCounter> ().enabled = true;

					float rand = UnityEngine.Random.value;
					bool randX = false;
					bool randZ = false;

					randX = rand <= 0.5f;
					randZ = rand >= 0.25f && rand <= 0.75f;

					float randomPosX = UnityEngine.Random.Range (0f, 35f);
					float randomPosZ = UnityEngine.Random.Range (0f, 35f);
					if (randomPosX < 15 && randomPosZ < 15) {
						if (UnityEngine.Random.value > 0.5f) {
							randomPosX = UnityEngine.Random.Range (15f, 35f);
						} else {
							randomPosZ = UnityEngine.Random.Range (15f, 35f);
						}
					}

					var v_center = new Vector3 (randomPosX * (randX ? 1 : -1), 0, randomPosZ * (randZ ? 1 : -1));

					// PhotonNetwork.Instantiate spawns the prefab on every client, looked up by
					// its name.
					var player = PhotonNetwork.Instantiate (playerPrefab.name, v_center, Quaternion.identity, 0);

					myPlayer = player.GetComponent<PlayerManager> ();
					myPlayer.currentWeapon = (PlayerManagerBase.WeaponType)weapon;
					myPlayer.playerCamera = playerCamera;
					myPlayer.killPanelContainer = killPanelContainer;
				}
				initialized = true;

				emojiButton.SetActive(true);

				StartCoroutine(UpdateScoreTable());
			}
		}

		IEnumerator LoadArena()
		{
			// The 6-second wait leaves the closing tutorial message on screen; which scene loads
			// then depends on internet reachability.
			yield return new WaitForSeconds (6f);

			if (Application.internetReachability == NetworkReachability.NotReachable) {
				SceneManager.LoadScene ("05");
			} else {
				SceneManager.LoadScene ("05LaunchScene");
			}
		}

		/// <summary>
		/// Updates the score table. Happens on a Callback from PUN.
		/// </summary> 
		public IEnumerator UpdateScoreTable()
		{
			// After half a second, a connected client asks all clients by RPC to rebuild their
			// tables; offline, the rebuild runs locally.
			yield return new WaitForSeconds (0.5f);
			if (PhotonNetwork.connected) {
				photonView.RPC ("RPCUpdateScoreTable", PhotonTargets.All);
			}else RPCUpdateScoreTable ();
		}



		[PunRPC]
		private void RPCUpdateScoreTable()
		{
			ResetScoreTable ();
		}



		private void ResetScoreTable()
		{
			WriteScoreTable ();
		}

		private void WriteScoreTable()
		{
			PlayerManager[] s = FindObjectsOfType (typeof(PlayerManager)) as PlayerManager[];
			int[] scores = new int[20];
			String[] names = new String[20];

			// Compare sorts all PlayerManagers by brains, highest first.
			Array.Sort (s, Compare);

			bool myPlayerShown = false;
			// Rows in the top five beyond the player count are cleared, and the top five ranks
			// fill rows 0 to 4. When the local player is reached, row 5 gets its rank as well, and
			// from index 5 on the loop stops once that has happened. For example, a local player
			// in 7th place fills row 5 with #7 at index 6, while one in 2nd place fills rows 1 and
			// 5.
			for (int i = 0; i < 20; i++) {

				if (i >= s.Length && i < 5) {
					scorePanel [i].FindChild ("PPos").GetComponent<Text> ().text = "";
					scorePanel [i].FindChild ("PName").GetComponent<Text> ().text = "";
					scorePanel [i].FindChild ("PKill").GetComponent<Text> ().text = "";
					scorePanel [i].FindChild ("PWeapon").GetComponent<Image> ().color = new Color32 (0, 0, 0, 0);
				}

				if (myPlayerShown && i > 4)
					break;

				if (i < 5 && i < s.Length) {
					SetPanelInfo (i, s [i]);
				}

				if(i < s.Length)
				{
					// Offline, any non-bot counts as the local player; online, it must also be
					// owned by this client.
					if ((isOffline && !s[i].isBot) || (s[i].gameObject.GetPhotonView().isMine && !s[i].isBot))
					{

						myPlayerShown = true;

						if (i > 4){
							SetPanelInfo(i, s[i], true);
						}
						else if (i < s.Length){
							SetPanelInfo(i, s[i]);
							SetPanelInfo(i, s[i], true);
						}
					}
				}
			}
		}

		void SetPanelInfo (int v, PlayerManager info, bool isLast = false)
		{
			// With isLast set, the row written is row 5, otherwise row v. The kill column shows
			// brains times 100, and the icon's colour and sprite follow the weapon, with any other
			// weapon shown as transparent.
			if (isLast) {
				scorePanel [5].FindChild ("PPos").GetComponent<Text> ().text = "#" + (v + 1);
				scorePanel [5].FindChild ("PName").GetComponent<Text> ().text = info.playerName + ":";
				scorePanel [5].FindChild ("PKill").GetComponent<Text> ().text = (info.playerBrains*100).ToString ();
				switch (info.currentWeapon) {
				case PlayerManagerBase.WeaponType.Fire:
					scorePanel [5].FindChild ("PWeapon").GetComponent<Image> ().color = new Color32(255,104,0,255);
					scorePanel [5].FindChild ("PWeapon").GetComponent<Image> ().sprite = fireHUD;
					break;
				case PlayerManagerBase.WeaponType.Water:
					scorePanel [5].FindChild ("PWeapon").GetComponent<Image>().color = new Color32(2,124,227,255);
					scorePanel [5].FindChild ("PWeapon").GetComponent<Image> ().sprite= waterHUD;
					break;
				case PlayerManagerBase.WeaponType.Punch:
					scorePanel [5].FindChild ("PWeapon").GetComponent<Image> ().color = new Color32(84,242,78,255);
					scorePanel [5].FindChild ("PWeapon").GetComponent<Image> ().sprite= gloveHUD;

					break;
				default:
					scorePanel [5].FindChild ("PWeapon").GetComponent<Image> ().color = new Color32(0,0,0,0);
					break;
				}
			} else {
				scorePanel [v].FindChild ("PPos").GetComponent<Text> ().text = "#" + (v + 1);
				scorePanel [v].FindChild ("PName").GetComponent<Text> ().text = info.playerName + ":";
				scorePanel [v].FindChild ("PKill").GetComponent<Text> ().text = (info.playerBrains*100).ToString ();
				switch (info.currentWeapon) {
				case PlayerManagerBase.WeaponType.Fire:
					scorePanel [v].FindChild ("PWeapon").GetComponent<Image> ().color = new Color32(255,104,0,255);
					scorePanel [v].FindChild ("PWeapon").GetComponent<Image> ().sprite = fireHUD;

						break;
				case PlayerManagerBase.WeaponType.Water:
					scorePanel [v].FindChild ("PWeapon").GetComponent<Image> ().color = new Color32(2,124,227,255);
					scorePanel [v].FindChild ("PWeapon").GetComponent<Image> ().sprite = waterHUD;
					break;
				case PlayerManagerBase.WeaponType.Punch:
					scorePanel [v].FindChild ("PWeapon").GetComponent<Image> ().color = new Color32(84,242,78,255);
					scorePanel [v].FindChild ("PWeapon").GetComponent<Image> ().sprite = gloveHUD;
					break;
				default:
					scorePanel [v].FindChild ("PWeapon").GetComponent<Image> ().color = new Color32(0,0,0,0);
					break;
				}
			}
		}

		int Compare(PlayerManager p1, PlayerManager p2)
		{
			// A positive result puts p1 after p2, so more brains sort first: p1 with 3 and p2 with
			// 5 gives 2.
			return p2.playerBrains - p1.playerBrains;
		}

		/// <summary>
		/// Happens when the player is disconnected from the current PUN Room.
		/// </summary>
		void OnPhotonPlayerDisconnected()
		{
			StartCoroutine (UpdateScoreTable ());


			// The count includes bots; below 3 PlayerManagers the free brains are switched off.
			if (FindObjectsOfType (typeof(PlayerManager)).Length < 3) {
				freeBrains.SetActive (false);
			}
		}

		/// <summary>
		/// Happens when a player connects to the current PUN Room.
		/// </summary>
		void OnPhotonPlayerConnected()
		{
			freeBrains.SetActive(FindObjectsOfType(typeof(PlayerManager)).Length >= 3);
		}

		public void OnPlayerDied()
		{
			if (StickRig) {
				StickRig.SetActive (false);
			}
		}

		public void OpenRating()
		{
			// The rated flag is saved before the external link opens.
			DisableRating ();
			Application.OpenURL("market://details?id=com.pritaren.IxteRio");
		}

		public void DisableRating()
		{
			PlayerPrefs.SetInt ("PlayerRated", 1);
		}
	}
}
