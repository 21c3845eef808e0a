/*
 * Runs the per-player logic of networked monkey matches on Photon: spawning projectiles and emojis
 * over RPC, building the player's equipment model, applying hits, handling death, respawn and
 * rewards, and syncing state each network tick. PlayerManagerBase holds the shared fields, the
 * shot and emoji RPCs and empty hit hooks. PusherManager and PlayerManager override those hooks.
 * PusherManager plays a last-monkey-standing mode where hits only shove and falling eliminates.
 * PlayerManager plays a life-based mode with weapon advantages, kills, brains and respawns. Both
 * read equipped item ids from the inventory, build the model once through an RPC guarded by a null
 * equipment manager, and pick a local, remote or bot action controller from photonView ownership.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Lean.Localization;

namespace Prototype
{
    /// <summary>
    /// Shared base for both player kinds: the RPC methods here must stay public and marked PunRPC,
    /// because Photon calls them by their string name.
    /// </summary>
    public class PlayerManagerBase : Photon.MonoBehaviour
    {
        #region Weapon & Skill
        public enum WeaponType { Water, Punch, Fire, Brain }
        public enum WeaponActionType { ShootWhileAiming, ShootOnAimRelease, ShootOnButtonPress }
        #endregion

        #region PUBLIC FIELDS
        public GameObject emojiContainer;
        public Sprite[] emojis;
        /// <summary>
        /// Chooses when a shot fires relative to aiming; PusherManager forces ShootOnAimRelease for
        /// the player this client owns.
        /// </summary>
        public WeaponActionType weaponActionType;
        public AudioClip[] onHitClips;
        [HideInInspector]
        public float distanceWalked;
        public WeaponType currentWeapon = WeaponType.Water;
        [Header("Configurações de vida")]
        public Image lifeBar;
        public Image lifeBG;
        [Header("Outras configurações")]
        public Texture defaultTexture;
        public Texture damagedTexture;
        public bool isBot = false;

        protected bool initialized = false;
        #endregion

        #region COMPONENTS
        public string playerName = "Curious George";
        public Text playerNameUI;
        protected MonkeyEquipmentManager MEM;
        public Animator animator;
        public Animator bodyAnimator;
        public Transform rotationPivot;

        public Animator Animator
        {
            get
            {
                return animator;
            }
        }

        public Animator BodyAnimator
        {
            get
            {
                return bodyAnimator;
            }
        }

        public Transform RotationPivot
        {
            get
            {
                return rotationPivot;
            }
        }

        protected CharacterController controller;

        public CharacterController CharacterController
        {
            get
            {
                return controller;
            }
        }

        #endregion

        #region NETWORK PATH & ROT SYNCH

        [HideInInspector]
        public Vector3 currentPosition = Vector3.zero;
        public int currentLatency = 0;
        [HideInInspector]
        public float currentRotation = 0.0f;
        #endregion

        #region LIFE FIELDS

        public GameObject RespawnScreenPrefab;
        protected GameObject RespawnScreen = null;
        public Text DeathMessage;

        [SerializeField]
        protected int m_maxPlayerLife = 100;
        /// <summary>
        /// Current life in points, kept between 0 and m_maxPlayerLife by LifeDamage, SetMaxLife and
        /// the refill and respawn paths in PlayerManager.
        /// </summary>
        public int m_playerLife = 100;

        public int MaxPlayerLife
        {
            get
            {
                return m_maxPlayerLife;
            }
        }

        public int playerLife
        {
            get
            {
                return m_playerLife;
            }
        }

        public Transform lifePivot;

        #endregion

        #region WEAPON FIELDS
        [HideInInspector]
        public Weapon myWeapon;
        #endregion

        #region PLAYER STATES
        public bool isMoving = false;
        public bool isAiming = false;
        public bool attacking = false;
        [HideInInspector]
        public bool shooting = false;
        public float moveSpeed = 4.0f;
        public bool canShoot = true;

        protected bool m_alive = true;
        public bool alive
        {
            get
            {
                return m_alive;
            }
        }

        protected float maxRad = 70.0f;
        #endregion

        #region UNITY LIFETIME

        void Start()
        {
        }

        void Update()
        {

        }
        #endregion

        #region EVENT HANDLERS

        public virtual void TakeHit(WeaponType weapon, Transform attacker, int damage = 10)
        {
        }

        public virtual void VerifyHit(PhotonPlayer target, WeaponType weaponType, int attackerId, int damage, float xPos, float zPos)
        {
        }

        #endregion

        #region NETWORK  SHOOT METHODS

        /// <summary>
        /// The owner broadcasts the shot to every client, itself included, so its own projectile
        /// also comes from RPCShot; a non-owning copy only spawns it locally and no RPC goes out.
        /// ShotsFired is counted once, on the owner, and never for bots.
        /// </summary>
        public void Shot(int weaponType, float xPos, float yPos, float zPos, float rotation, float rotationW)
        {
            if (photonView.isMine)
            {
                photonView.RPC("RPCShot", PhotonTargets.All, weaponType, xPos, yPos, zPos, rotation, rotationW);
                if (!isBot)
                {
                    BackendFacade.Instance.inventoryManager.ShotsFired++;
                }
            }
            else
            {
                RPCShot(weaponType, xPos, yPos, zPos, rotation, rotationW);
            }
        }

        [PunRPC]
        public void RPCShot(int weaponType, float xPos, float yPos, float zPos, float rotation, float rotationW)
        {
            // The rotation is rebuilt from just the y and w parts of a quaternion, so the callers
            // must pass those two parts of a rotation about the vertical axis; x and z are forced
            // to zero.
            ProjectilePool.Instance.PoolInstantiate(this, (WeaponType)weaponType, new Vector3(xPos, yPos, zPos), new Quaternion(0.0f, rotation, 0.0f, rotationW), 0);
        }
        #endregion

        #region NETWORK EMOJIMETHODS

        [PunRPC]
        public void RPCShowEmoji(int emojiId)
        {
            // Runs as a coroutine so the pop, hold and fade animation spreads over several frames.
            StartCoroutine(ShowEmoji(emojiId));
        }

        private IEnumerator ShowEmoji(int emojiId)
        {
            // While an emoji is still showing, any new one is dropped and not queued.
            if (emojiContainer.activeSelf)
                yield break;

            emojiContainer.GetComponent<Image>().sprite = emojis[emojiId];

            // The first four ids have a second version, twelve places later, used when the
            // language is not Portuguese; for example id 2 shows sprite 14 in English and sprite 2
            // in Portuguese.
            if (emojiId < 4)
            {
                if (LeanLocalization.CurrentLanguage == "Portuguese")
                {
                    emojiContainer.GetComponent<Image>().sprite = emojis[emojiId];
                }
                else
                {
                    emojiContainer.GetComponent<Image>().sprite = emojis[emojiId + 12];
                }
            }

            emojiContainer.SetActive(true);

            //POP UP - 1 segundo
            for (float _n = 0.0f; _n < 1f; _n += Time.deltaTime)
            {
                // The scale grows from 0.5 toward 1.5 as _n climbs by the frame time after each
                // fixed-update wait.
                emojiContainer.transform.localScale = new Vector3(1f, 1f, 1f) * (0.5f + _n);
                yield return new WaitForFixedUpdate();
            }

            //"POP DOWN" - 0.5 segundo
            for (float _n = 0.0f; _n < 0.5f; _n += Time.deltaTime)
            {
                // Shrinks from 1.5 back toward 1.0 over about half a second, before the scale
                // snaps to exactly 1.
                emojiContainer.transform.localScale = new Vector3(1f, 1f, 1f) * (1.5f - _n);
                yield return new WaitForFixedUpdate();
            }

            emojiContainer.transform.localScale = new Vector3(1f, 1f, 1f);

            //2 segundos na tela
            yield return new WaitForSeconds(2.0f);

            //FADE DOWN - 0.5 segundo
            for (float _n = 0.0f; _n < 1f; _n += (Time.deltaTime*2))
            {
                // Because _n climbs by twice the frame time, the scale falls from 1 to 0 in about
                // half a second.
                emojiContainer.transform.localScale = new Vector3(1f, 1f, 1f) * (1.0f - _n);
                yield return new WaitForFixedUpdate();
            }

            // Hiding the container also lets the next emoji through the activeSelf check at the
            // start.
            emojiContainer.SetActive(false);
        }

        #endregion

        // Os ids dos itens equipados no inventário, na ordem dos slots (corpo, rosto, pés, mão, cabeça, pescoço, especial)
        public static int[] EquippedItemIds()
        {
            // Slot i + 1 is written to index i, so the seven slots fill indices 0 to 6 and index 7
            // stays 0; index 6 is the special slot, which later picks the model resource.
            int[] ids = new int[8];
            for (int i = 0; i < 7; i++)
            {
                // Each equipped entry is split on '_' and its second piece parsed, so an entry
                // like "hat_12" gives 12; an entry without '_' or with a non-numeric second piece
                // throws.
                ids[i] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[(InventoryManager.SlotId)(i + 1)].Split('_')[1]);
            }
            return ids;
        }

        /// <summary>
        /// Item ids of this player, sent through the model-building RPCs so that other clients can
        /// dress their copy the same way.
        /// </summary>
        protected int[] itemIds = new int[8];
    }

    /// <summary>
    /// Player for the push mode: hits only shove the body, falling below the map eliminates, and
    /// the last survivor wins.
    /// </summary>
    public class PusherManager : PlayerManagerBase, IPunObservable
    {
        public bool logSerializeViewWrite = false;
        public bool logSerializeViewRead = false;

        #region COMPONENTS

        [Header("Configurações de arma")]

        public Transform playerCamera;
        private Transform fireWeapon;
        private Transform waterWeapon;
        private Transform punchWeapon;
        public Transform cameraPosition;
        private GameObject leaveButton;
        #endregion

        /// <summary>
        /// Set once this player's owner has fallen off the map; it decides between the win and lose
        /// branches of ShowDeathScreen.
        /// </summary>
        private bool eliminated = false;
        /// <summary>
        /// Set once the result screen has been shown, so that Update shows it only once.
        /// </summary>
        private bool finished = false;

        /// <summary>
        /// Static, so it is shared by every PusherManager on this client; each client counts down
        /// its own copy when RPCPlayerDeath arrives.
        /// </summary>
        public static int aliveCount = 4;


        #region UNITY LIFETIME

        void Start()
        {
            leaveButton = GameObject.Find("Canvas/leaveButton");

            // Every player's Start puts the shared count back to 4, so it only holds while exactly
            // four players spawn before anyone dies.
            aliveCount = 4;
            if (playerCamera != null)
            {
                SetCamera();
            }

            myWeapon = GetComponent<Weapon>();
            

            // With no owner the view is offline: the model comes straight from the inventory's
            // special slot, and local input drives it.
            if (photonView.owner == null)
            {
                GameObject equipment = Instantiate(Resources.Load("SpecialEquipment/" + int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.special].Split(new[] { '_' })[1])) as GameObject, transform.position, transform.rotation);
                equipment.transform.parent = RotationPivot;
                equipment.transform.localScale = new Vector3(1f, 1f, 1f);
                MEM = equipment.GetComponent<MonkeyEquipmentManager>();
                MEM.playerManager = this;
                MEM.Assemble(false);
                animator = GetComponentInChildren<Animator>();
                currentWeapon = WeaponType.Punch;

                GetComponent<PusherActionController>().enabled = true;
            }
            else
            {
                playerName = photonView.owner.NickName;

                // Players without a nickname get a name built from their owner id.
                if (photonView.owner.NickName != string.Empty)
                {
                    playerName = photonView.owner.NickName;
                }
                else
                {
                    playerName = "Cézar " + photonView.ownerId;
                }

                playerNameUI.text = playerName;

                // Only the owner reads its inventory and broadcasts its items; other clients build
                // this model when RPCAssembleMonkey arrives.
                if (photonView.isMine)
                {
                    #region Itens equipados

                    itemIds[0] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.body].Split(new[] { '_' })[1]);
                    itemIds[1] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.face].Split(new[] { '_' })[1]);
                    itemIds[2] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.feet].Split(new[] { '_' })[1]);
                    itemIds[3] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.handle].Split(new[] { '_' })[1]);
                    itemIds[4] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.head].Split(new[] { '_' })[1]);
                    itemIds[5] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.neck].Split(new[] { '_' })[1]);
                    itemIds[6] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.special].Split(new[] { '_' })[1]);

                    #endregion

                    AssembleMonkey(itemIds);

                    weaponActionType = WeaponActionType.ShootOnAimRelease;
                    playerNameUI.text = playerName;
                    GetComponent<PusherActionController>().enabled = true;
                }
                else
                {
                    GetComponent<RemoteActionController>().enabled = true;

                    // Remote copies follow the network stream, so gravity is switched off to keep
                    // physics from pulling them away from the synced position.
                    GetComponent<Rigidbody>().useGravity = false;
                }
            }

            currentWeapon = WeaponType.Punch;

            // Each instance creates its own hidden result panel, which ShowDeathScreen fills and
            // shows later.
            RespawnScreen = Instantiate(RespawnScreenPrefab);
            RespawnScreen.SetActive(false);

            animator = GetComponentInChildren<Animator>();
            if (animator)
            {
                animator.speed = 1.25f;
            }
            if (bodyAnimator)
            {
                bodyAnimator.speed = 1.25f;
            }
        }

        /// <summary>
        /// Photon calls this when a player joins the room; the owner sends its items only to the
        /// newcomer, so the late joiner can build this model.
        /// </summary>
        private void OnPhotonPlayerConnected(PhotonPlayer other)
        {
            AssembleMine(other);
        }

        // Update is called once per frame
        void Update()
        {
            if (!eliminated)
            {
                // Death by falling
                if (transform.position.y < -50f && photonView.isMine)
                {
                    // The death RPC goes out before the local flags change; eliminated then keeps
                    // this branch from sending the RPC again on later frames.
                    PlayerDeath();
                    eliminated = true;
                    GetComponent<PusherActionController>().enabled = false;
                    leaveButton.GetComponent<Image>().enabled = true;
                    leaveButton.GetComponentInChildren<Text>().enabled = true;
                    // The leave button opens the lose screen whenever the eliminated player taps
                    // it, without waiting for the match to end.
                    leaveButton.GetComponent<Button>().onClick.AddListener(ShowDeathScreen);
                }
            }

            // With one player left the owner's screen opens once: the win branch if it was never
            // eliminated, the lose branch otherwise.
            if (aliveCount == 1 && !finished && photonView.isMine)
            {
                ShowDeathScreen();
                finished = true;
            }


        }
        #endregion

        // Lógica dos placards :)
        private void ShowDeathScreen()
        {
            // Setting finished here also covers the leave-button path, so Update will not open the
            // screen a second time.
            finished = true;
            leaveButton.SetActive(false);
            GameObject.Find("DualStickRig").SetActive(false);
            // Only the owner's copy shows a screen; the surviving owner gets the win rewards of 50
            // coins, 15 experience and a win, and those match the text "+50" and "+15".
            if (!eliminated && photonView.isMine)
            {
                DeathPanelManager panel = RespawnScreen.GetComponent<DeathPanelManager>();

                BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 50, null);
                BackendFacade.Instance.inventoryManager.Experience += 15;
                BackendFacade.Instance.inventoryManager.RumbleWins++;
                BackendFacade.Instance.inventoryManager.Save();

                panel.deathMessage.text = "\n+50\n\n+15";
                panel.killerInfo.color = new Color32(0, 255, 2, 255);
                if (LeanLocalization.CurrentLanguage == "Portuguese")
                {
                    panel.killerInfo.text = "Você venceu!";
                }
                else
                {
                    panel.killerInfo.text = "YOU WIN!";
                }
                RumbleManager.Instance.announcer.clip = RumbleManager.Instance.victoryClip;
                RumbleManager.Instance.announcer.Play();

                RespawnScreen.SetActive(true);

                GetComponent<PusherActionController>().enabled = false;
                animator.SetBool("isRunning", false);
                bodyAnimator.SetBool("isRunning", false);
            }
            else if (photonView.isMine)
            {
                DeathPanelManager panel = RespawnScreen.GetComponent<DeathPanelManager>();

                panel.deathMessage.text = "\n0" + "\n\n" + "+5";
                panel.killerInfo.color = new Color32(255, 109, 0, 255);

                if (LeanLocalization.CurrentLanguage == "Portuguese")
                {
                    panel.killerInfo.text = "Você perdeu...";
                }
                else
                {
                    panel.killerInfo.text = "YOU LOSE...";
                }

                RumbleManager.Instance.announcer.clip = RumbleManager.Instance.defeatClip;
                RumbleManager.Instance.announcer.Play();

                BackendFacade.Instance.inventoryManager.Experience += 5;
                BackendFacade.Instance.inventoryManager.Save();

                RespawnScreen.SetActive(true);

                GetComponent<PusherActionController>().enabled = false;
            }

        }

        private void SetCamera()
        {
            // Attaches the camera to the camera mount, resets its offsets, and moves the audio
            // listener from the camera onto the player object.
            playerCamera.transform.parent = cameraPosition;
            playerCamera.transform.localPosition = new Vector3(0f, 0f, 0f);
            playerCamera.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
            playerCamera.GetComponent<AudioListener>().enabled = false;
            gameObject.AddComponent<AudioListener>();
        }

        void NetworkAttackParticles()
        {
            myWeapon.Shot();
        }

        public void AssembleMonkey(int[] itemIds)
        {
            // Sends to every client, the owner included, so every copy builds its model through
            // RPCAssembleMonkey.
            photonView.RPC("RPCAssembleMonkey", PhotonTargets.All, itemIds);
        }

        #region NETWORK KILLPLAYER

        [PunRPC]
        public void RPCPlayerDeath()
        {
            // Runs on every client: each one lowers its own alive count and hides this player's
            // model and life bar.
            aliveCount--;
            animator.enabled = false;
            rotationPivot.gameObject.SetActive(false);
            lifePivot.gameObject.SetActive(false);
        }

        public void PlayerDeath()
        {
            photonView.RPC("RPCPlayerDeath", PhotonTargets.All);
        }

        #endregion

        [PunRPC]
        public void RPCAssembleMine()
        {
            // Only the owner answers, resending its stored item ids to every client.
            if (photonView.isMine)
                photonView.RPC("RPCAssembleMonkey", PhotonTargets.All, itemIds);
        }

        public void AssembleMine(PhotonPlayer target)
        {
            // Sends to one player only, used for players who join after the model was built.
            if (photonView.isMine)
                photonView.RPC("RPCAssembleMonkey", target, itemIds);
        }

        [PunRPC]
        public void RPCAssembleMonkey(int[] itemIds)
        {
            // The null check makes repeated assemble RPCs, such as a broadcast and a later
            // targeted resend, build the model only once.
            if (MEM == null)
            {
                // Index 6 of the array, the special slot, names the model resource that is loaded.
                GameObject equipment = Instantiate(Resources.Load("SpecialEquipment/" + itemIds[6]) as GameObject, transform.position, transform.rotation);
                equipment.transform.parent = RotationPivot;

                animator = equipment.GetComponent<Animator>();

                MEM = equipment.GetComponent<MonkeyEquipmentManager>();
                MEM.playerManager = this;
                MEM.NetworkAssemble(itemIds);

                WeaponMeshFind();
            }
        }
        private void WeaponMeshSwitch(bool active)
        {
            punchWeapon.GetComponent<Renderer>().enabled = true;
        }

        private void WeaponMeshFind()
        {
            // Scans every object tagged WeaponMesh in the scene and keeps only those under this
            // player, matching them by exact object name.
            GameObject[] weaponList = GameObject.FindGameObjectsWithTag("WeaponMesh");
            foreach (GameObject weapon in weaponList)
            {
                if (weapon.transform.IsChildOf(transform))
                {
                    if (weapon.transform.name == "WaterGun")
                    {
                        waterWeapon = weapon.transform;
                    }
                    if (weapon.transform.name == "FireGun")
                    {
                        fireWeapon = weapon.transform;
                    }
                    if (weapon.transform.name == "punchWeapon")
                    {
                        punchWeapon = weapon.transform;
                    }
                }
            }
            WeaponMeshSwitch(true);
        }

        #region NETWORK TAKEHIT

        /// <summary>
        /// Online, the hit goes to every client as an RPC carrying the attacker's position;
        /// offline, the push is applied directly.
        /// </summary>
        public override void TakeHit(WeaponType weapon, Transform attacker, int damage = 10)
        {
            if (photonView.owner != null)
            {
                if (attacker != null)
                {
                    photonView.RPC("RPCLifeDamage", PhotonTargets.All, weapon, attacker.position, damage);
                }
                else
                {
                    photonView.RPC("RPCLifeDamage", PhotonTargets.All, weapon, attacker.position, damage);
                }
            }
            else
            {
                RPCLifeDamage(weapon, attacker.position, damage);
            }
        }

        // The shooter's client verifies its shot's hit (Projectile): the push goes to every client
        public override void VerifyHit(PhotonPlayer target, WeaponType weaponType, int attackerId, int damage, float xPos, float zPos)
        {
            // The attacker is looked up by view id; when that view no longer exists on this
            // client, no push happens.
            if (PhotonView.Find(attackerId) != null)
            {
                TakeHit(weaponType, PhotonView.Find(attackerId).transform, damage);
            }
        }

        [PunRPC]
        public void RPCLifeDamage(WeaponType weapon, Vector3 attackerpos, int damage = 10)
        {
            // Pushes the body straight away from the attacker with an impulse of 10: for example,
            // an attacker at (0,0,0) and a player at (3,0,4) give the direction (0.6,0,0.8) and
            // the impulse (6,0,8). Life is not changed.
            Vector3 dir = transform.position - attackerpos;
            dir.Normalize();

            GetComponent<Rigidbody>().AddForce(dir * 10, ForceMode.Impulse);
        }
        #endregion

        #region NETWORK SERIALIZE

        /// <summary>
        /// The writer and reader must handle the same values in the same order; the running and
        /// aiming flags and the yaw go out only while the animator is enabled and the pivot exists,
        /// so both sides need the same state there to stay aligned.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                if (!logSerializeViewWrite)
                {
                    // Logs only the first write of each instance; the flag turns further logging
                    // off.
                    Debug.Log("[OnPhotonSerializeView] " + playerName + " WRITE - Original enviando dados para cópias remotas.");
                    logSerializeViewWrite = true;
                }
                //We own this player: send the others our data
                stream.SendNext(transform.position);
                gameObject.layer = 2;
                if (animator.enabled)
                {
                    stream.SendNext(animator.GetBool("isRunning"));
                    stream.SendNext(animator.GetBool("Aiming"));
                }
                if (rotationPivot)
                {
                    stream.SendNext(rotationPivot.eulerAngles.y);
                }
                stream.SendNext((int)currentWeapon);
                gameObject.layer = 8;
            }
            else
            {

                if (!logSerializeViewRead)
                {
                    Debug.Log("[OnPhotonSerializeView] " + playerName + " READ - Cópia remota recebendo dados do original.");
                    logSerializeViewRead = true;
                }
                //Network player, receive data
                currentPosition = (Vector3)stream.ReceiveNext();
                bool tempAiming = false;
                if (animator.enabled)
                {
                    bool running = (bool)stream.ReceiveNext();
                    // Only changes the parameters when the value differs, and mirrors each change
                    // to the body animator.
                    if (animator.GetBool("isRunning") != running)
                    {
                        animator.SetBool("isRunning", running);
                        BodyAnimator.SetBool("isRunning", running);
                    }
                    tempAiming = (bool)stream.ReceiveNext();
                    if (animator.GetBool("Aiming") != tempAiming)
                    {
                        animator.SetBool("Aiming", tempAiming);
                        BodyAnimator.SetBool("Aiming", tempAiming);
                    }

                }
                if (rotationPivot)
                {
                    currentRotation = (float)stream.ReceiveNext();


                    // Applies the received yaw to the pivot at once, without smoothing.
                    rotationPivot.rotation = Quaternion.Euler(transform.rotation.x, currentRotation, transform.rotation.z);
                }
                currentWeapon = (WeaponType)(int)stream.ReceiveNext();
            }
        }
        #endregion
    }

    /// <summary>
    /// Player for the life-based mode: weapon advantages, kills, brain pickups, death rewards and
    /// respawns, played by humans or by bots.
    /// </summary>
    public class PlayerManager : PlayerManagerBase, IPunObservable
    {
        /// <summary>
        /// Static flags shared by every player on this client; tutorialStatus goes up each time a
        /// player this client does not own dies during the tutorial.
        /// </summary>
        public static bool inGame = false;
        public static bool onTutorial = false;
        public static int tutorialStatus = 0;

        #region COMPONENTS

        [Header("Configurações da câmera")]
        public Camera playerCamera;
        public Transform cameraPosition;
        public Transform killPanelContainer;
        #endregion

        /// <summary>
        /// Brains held now; it goes up with each brain RPC and drops to 0 on death.
        /// </summary>
        public int playerBrains = 0;

        /// <summary>
        /// Kills since the last respawn, counted on each client's copy of the killer; it sets the
        /// coins and experience on the death screen.
        /// </summary>
        private int lifeKills = 0;
        /// <summary>
        /// Seconds alive, summed in Update; SaveStatistics moves its whole seconds into the
        /// inventory.
        /// </summary>
        private float playTime = 0.0f;

        // The own player of this client: the offline player or the one this client owns, never a bot
        private bool OwnPlayer
        {
            get
            {
                // A view with no owner counts as offline and so as this client's, for example a
                // local tutorial or shop player.
                return !isBot && (photonView.owner == null || photonView.isMine);
            }
        }

        // Its statistics count: never a bot, and only the view this client owns online
        private bool CountsStatistics
        {
            get
            {
                // Stricter than OwnPlayer: offline views fail isMine, so nothing is counted
                // outside online matches.
                return !isBot && photonView.isMine;
            }
        }

        #region UNITY LIFETIME

        void Start()
        {
            controller = GetComponent<CharacterController>();
            myWeapon = GetComponent<Weapon>();

            // A model already placed under the prefab is reused, and then the RPCAssembleMonkey
            // calls below skip building a new one.
            if (MEM == null)
            {
                MEM = GetComponentInChildren<MonkeyEquipmentManager>();
            }
            if (MEM != null)
            {
                MEM.playerManager = this;
            }

            if (OwnPlayer)
            {
                #region Itens equipados

                itemIds = EquippedItemIds();

                #endregion
            }

            if (photonView.owner == null)
            {
                if (OwnPlayer && !string.IsNullOrEmpty(BackendFacade.Instance.inventoryManager.FavName))
                {
                    playerName = BackendFacade.Instance.inventoryManager.FavName;
                }

                // Offline there is no network, so the model is built directly.
                RPCAssembleMonkey(itemIds);
            }
            else
            {
                if (!isBot)
                {
                    if (photonView.owner.NickName != string.Empty)
                    {
                        playerName = photonView.owner.NickName;
                    }
                    else
                    {
                        playerName = "Cézar " + photonView.ownerId;
                    }
                }

                if (photonView.isMine)
                {
                    // The owner builds its own copy first, then sends a buffered RPC so that
                    // players joining later also receive the items; the MEM check stops the
                    // owner's copy being built twice.
                    RPCAssembleMonkey(itemIds);
                    photonView.RPC("RPCAssembleMonkey", PhotonTargets.AllBufferedViaServer, itemIds);
                }
            }

            if (playerNameUI)
            {
                playerNameUI.text = playerName;
            }

            if (playerCamera != null)
            {
                SetCamera();
            }

            if (OwnPlayer && RespawnScreenPrefab)
            {
                RespawnScreen = Instantiate(RespawnScreenPrefab);
                RespawnScreen.SetActive(false);
                RespawnScreen.GetComponent<DeathPanelManager>().playerManager = this;
            }

            // Picks exactly one controller: remote copies follow the network, bots owned here or
            // offline use the bot controller, and all other players use local input.
            if (photonView.owner != null && !photonView.isMine)
            {
                GetComponent<RemoteActionController>().enabled = true;
            }
            else if (isBot)
            {
                GetComponent<BotActionController>().enabled = true;
            }
            else
            {
                GetComponent<LocalActionController>().enabled = true;
            }

            UpdateLifeBar();
            // Set last, so that WeaponChange does not count statistics for weapon changes made
            // while the player is still starting up.
            initialized = true;

            Debug.Log("[PlayerManager] " + playerName + " criado" + (isBot ? " (bot)." : "."));
        }

        void Update()
        {
            // Time only counts while initialized and alive, and only on the owning client of a
            // non-bot.
            if (initialized && m_alive && CountsStatistics)
            {
                playTime += Time.deltaTime;
            }
        }
        #endregion

        private void SetCamera()
        {
            playerCamera.transform.parent = cameraPosition;
            playerCamera.transform.localPosition = new Vector3(0f, 0f, 0f);
            playerCamera.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        }

        #region MODEL

        [PunRPC]
        public void RPCAssembleMonkey(int[] itemIds)
        {
            if (MEM == null)
            {
                // Index 6 of the item ids, the special slot, chooses the model that is built.
                InstantiateModel(itemIds[6], itemIds);
            }
        }

        // Replaces the shown monkey by the special model dressed with the given items (the shop's preview too)
        public void InstantiateModel(int special, int[] itemIds)
        {
            if (MEM != null)
            {
                // Any model already shown is destroyed first, so this method can re-dress the
                // player repeatedly.
                Destroy(MEM.gameObject);
            }

            GameObject equipment = Instantiate(Resources.Load("SpecialEquipment/" + special) as GameObject, RotationPivot.position, RotationPivot.rotation);
            equipment.transform.parent = RotationPivot;
            equipment.transform.localScale = new Vector3(1f, 1f, 1f);

            animator = equipment.GetComponent<Animator>();

            MEM = equipment.GetComponent<MonkeyEquipmentManager>();
            MEM.playerManager = this;
            // The new model's animator replaces the old one, so the animator parameters set
            // elsewhere now drive this model.
            MEM.NetworkAssemble(itemIds);
        }

        /// <summary>
        /// Sets the idle flag on both animators and ends at once; the coroutine form only lets
        /// callers start it with StartCoroutine.
        /// </summary>
        public IEnumerator IdleAction()
        {
            Debug.Log("[PlayerManager] " + playerName + " parado há 10 segundos.");
            animator.SetBool("Idle", true);
            bodyAnimator.SetBool("Idle", true);
            yield break;
        }

        public IEnumerator IdleCancel()
        {
            animator.SetBool("Idle", false);
            bodyAnimator.SetBool("Idle", false);
            yield break;
        }

        #endregion

        #region BOTS

        // Makes a monkey instantiated online by this client act as a fill bot on every client
        public void BotSetup()
        {
            // Buffered through the server so that players joining later also mark this view as a
            // bot.
            photonView.RPC("RPCBotSetup", PhotonTargets.AllBufferedViaServer);
        }

        [PunRPC]
        public void RPCBotSetup()
        {
            isBot = true;
            // The bot is named after its view id.
            playerName = "Cézar " + photonView.viewID;
            if (playerNameUI)
            {
                playerNameUI.text = playerName;
            }
            // Only the creating client drives the bot; the others keep the controller picked in
            // Start for a remote view.
            if (photonView.isMine)
            {
                GetComponent<BotActionController>().enabled = true;
            }
        }

        #endregion

        #region LIFE

        public void LifeRefill()
        {
            // Sets life back to the maximum; only the owning client of a non-bot adds to the
            // HealthRefills count.
            m_playerLife = m_maxPlayerLife;
            UpdateLifeBar();

            if (CountsStatistics)
            {
                BackendFacade.Instance.inventoryManager.HealthRefills++;
            }
        }

        public void SetMaxLife(int maxLife)
        {
            m_maxPlayerLife = maxLife;
            // Lowering the maximum clamps current life down, for example 100 life with a new
            // maximum of 80 gives 80; raising the maximum leaves life as it is.
            if (m_playerLife > m_maxPlayerLife)
            {
                m_playerLife = m_maxPlayerLife;
            }
            UpdateLifeBar();
        }

        public void UpdateLifeBar()
        {
            if (lifeBar)
            {
                // The fill is life over maximum, for example 35 of 100 gives 0.35.
                lifeBar.fillAmount = (float)m_playerLife / m_maxPlayerLife;
            }
        }

        #endregion

        #region WEAPON & BRAINS

        public void WeaponChange(WeaponType weapon)
        {
            // Only a real change, made after Start and on the owning client of a non-bot, adds to
            // WeaponChanges.
            if (initialized && weapon != currentWeapon && CountsStatistics)
            {
                BackendFacade.Instance.inventoryManager.WeaponChanges++;
            }
            currentWeapon = weapon;
            Debug.Log("[PlayerManager] " + playerName + " trocou de arma: " + weapon);
            UpdateScores();
        }

        public void GetBrain()
        {
            // Online, the RPC raises the brain count on every client's copy; offline it is raised
            // locally.
            if (photonView.owner != null)
            {
                photonView.RPC("RPCGetBrain", PhotonTargets.All);
            }
            else
            {
                RPCGetBrain();
            }
        }

        [PunRPC]
        public void RPCGetBrain()
        {
            playerBrains++;
            GhostBrainManager brains = GetComponentInChildren<GhostBrainManager>();
            if (brains)
            {
                brains.AddBrain();
            }
            UpdateScores();
        }

        private void UpdateScores()
        {
            if (GameManager.Instance)
            {
                // The score table refreshes on GameManager, when one exists.
                GameManager.Instance.StartCoroutine(GameManager.Instance.UpdateScoreTable());
            }
        }

        #endregion

        #region NETWORK TAKEHIT

        public override void TakeHit(WeaponType weapon, Transform attacker, int damage = 10)
        {
            if (photonView.owner != null)
            {
                // int.MaxValue marks a hit with no attacker, or one whose attacker has no
                // PhotonView; RPCLifeDamage turns it back into null.
                int attackerID = int.MaxValue;
                if (attacker != null && attacker.gameObject.GetPhotonView() != null)
                {
                    attackerID = attacker.gameObject.GetPhotonView().viewID;
                }
                photonView.RPC("RPCLifeDamage", PhotonTargets.All, weapon, attackerID, damage);
            }
            else
            {
                LifeDamage(weapon, attacker, damage);
            }
        }

        public override void VerifyHit(PhotonPlayer target, WeaponType weaponType, int attackerId, int damage, float xPos, float zPos)
        {
            // Nothing is sent when this copy is already dead or the attacker view is not found on
            // this client.
            if (m_alive && PhotonView.Find(attackerId) != null)
            {
                photonView.RPC("RPCLifeDamage", PhotonTargets.All, weaponType, attackerId, damage);
            }
        }

        [PunRPC]
        public void RPCLifeDamage(WeaponType weapon, int attackerID, int damage = 10)
        {
            // The hit arrives on every client; each one finds the attacker by view id, and a
            // missing view or the marker value both lead to a hit with no killer.
            PhotonView attackerView = attackerID != int.MaxValue ? PhotonView.Find(attackerID) : null;
            LifeDamage(weapon, attackerView != null ? attackerView.transform : null, damage);
        }

        // Fire beats Punch, Punch beats Water, Water beats Fire; Brain (traps, lasers) is plain
        private static bool Beats(WeaponType winner, WeaponType loser)
        {
            // Any pair not listed, the same type twice or Brain on either side, has no winner.
            return (winner == WeaponType.Fire && loser == WeaponType.Punch) ||
                   (winner == WeaponType.Punch && loser == WeaponType.Water) ||
                   (winner == WeaponType.Water && loser == WeaponType.Fire);
        }

        private void LifeDamage(WeaponType weapon, Transform attacker, int damage)
        {
            // Once dead, extra hits are ignored, so death and kill credit happen only once per
            // life.
            if (!m_alive)
            {
                return;
            }

            // A beating weapon doubles the damage and a beaten one halves it with integer
            // division: for example, 10 from Fire on a Punch holder becomes 20, while 15 from
            // Water on a Punch holder becomes 7.
            if (Beats(weapon, currentWeapon))
            {
                damage *= 2;
            }
            else if (Beats(currentWeapon, weapon))
            {
                damage /= 2;
            }

            m_playerLife -= damage;
            if (m_playerLife < 0)
            {
                m_playerLife = 0;
            }
            UpdateLifeBar();

            // The attacker counts as the killer only when it is a PlayerManager.
            PlayerManager killer = attacker != null ? attacker.GetComponent<PlayerManager>() : null;
            if (weapon != WeaponType.Brain)
            {
                // Since this runs on every client, each counter goes up only on the client that
                // owns the victim or the shooter, so each one rises once per hit. Brain hits are
                // left out.
                if (CountsStatistics)
                {
                    BackendFacade.Instance.inventoryManager.ShotsTaken++;
                }
                if (killer != null && killer.CountsStatistics)
                {
                    BackendFacade.Instance.inventoryManager.ShotsHit++;
                }
            }

            if (m_playerLife <= 0)
            {
                PlayerDeath(weapon, killer);
            }
        }

        #endregion

        #region DEATH & RESPAWN

        private void PlayerDeath(WeaponType weapon, PlayerManager killer)
        {
            // The character controller is switched off so the dead player cannot move until
            // RespawnPlayer turns it back on.
            m_alive = false;
            controller.enabled = false;
            Debug.Log("[PlayerManager] " + playerName + " morreu" + (killer != null ? " (" + killer.playerName + ")." : "."));

            GhostBrainManager brains = GetComponentInChildren<GhostBrainManager>();
            if (brains)
            {
                brains.LoseBrains();
            }
            playerBrains = 0;

            rotationPivot.gameObject.SetActive(false);
            if (lifePivot)
            {
                lifePivot.gameObject.SetActive(false);
            }

            // Self-kills give no credit; kills and weekly kills go up and are saved only on the
            // killer's own client.
            if (killer != null && killer != this)
            {
                killer.lifeKills++;
                if (killer.CountsStatistics)
                {
                    BackendFacade.Instance.inventoryManager.PlayerKills++;
                    BackendFacade.Instance.inventoryManager.KillsWeekly++;
                    killer.SaveStatistics();
                }
            }

            // Death statistics, the GameManager notice and the death screen happen only on this
            // player's own client.
            if (OwnPlayer)
            {
                if (CountsStatistics && weapon == WeaponType.Brain)
                {
                    BackendFacade.Instance.inventoryManager.LaserDeaths++;
                }
                else if (CountsStatistics)
                {
                    BackendFacade.Instance.inventoryManager.ShotDeaths++;
                }

                if (GameManager.Instance)
                {
                    GameManager.Instance.OnPlayerDied();
                }
                ShowDeathScreen(killer);
            }
            else if (onTutorial)
            {
                tutorialStatus++;
            }

            UpdateScores();

            // Only bots under the bot pool return to it, and the bot count goes down by one.
            if (isBot && BotPool.Instance && transform.parent == BotPool.Instance.transform)
            {
                BotPool.Instance.PoolDestroy(this);
                GameManager.Instance.botAmount--;
            }
        }

        // Lógica dos placards :)
        private void ShowDeathScreen(PlayerManager killer)
        {
            // Rewards grow with kills since the last respawn: for example, 3 kills give 30 coins
            // and 5 + 15 = 20 experience.
            int coins = lifeKills * 10;
            int experience = 5 + lifeKills * 5;

            DeathPanelManager panel = RespawnScreen.GetComponent<DeathPanelManager>();
            // The panel gets the experience and level from before the reward is added, along with
            // the amounts, so that it can animate the gain.
            panel.prevExp = BackendFacade.Instance.inventoryManager.Experience;
            panel.prevLevel = BackendFacade.Instance.inventoryManager.PlayerLevel;
            panel.playerKills = lifeKills;
            panel.receivedCoins = coins;
            panel.receivedExp = experience;

            // The currency call only goes out when there is something to add.
            if (coins > 0)
            {
                BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, coins, null);
            }
            BackendFacade.Instance.inventoryManager.Experience += experience;
            SaveStatistics();

            panel.killerInfo.color = new Color32(255, 109, 0, 255);
            if (LeanLocalization.CurrentLanguage == "Portuguese")
            {
                panel.killerInfo.text = killer != null ? "Eliminado por " + killer.playerName : "Você foi eliminado!";
            }
            else
            {
                panel.killerInfo.text = killer != null ? "Eliminated by " + killer.playerName : "You were eliminated!";
            }

            RespawnScreen.SetActive(true);
            panel.StartCoroutine(panel.DPMAnim());
        }

        // Moves the walked distance and the play time to the inventory and saves it
        private void SaveStatistics()
        {
            BackendFacade.Instance.inventoryManager.DistanceWalked += (int)distanceWalked;
            // Only whole units move to the inventory and the fraction stays for later: 12.7 metres
            // walked adds 12 and keeps about 0.7.
            distanceWalked -= (int)distanceWalked;
            BackendFacade.Instance.inventoryManager.PlayTime += (int)playTime;
            playTime -= (int)playTime;
            BackendFacade.Instance.inventoryManager.Save();
        }

        public void Respawn()
        {
            RespawnScreen.SetActive(false);
            if (GameManager.Instance)
            {
                GameManager.Instance.StickRig.SetActive(true);
            }
            // A delay of 0 puts the player back at the next frame.
            StartCoroutine(RespawnPlayer(0));
        }

        public IEnumerator RespawnPlayer(int delay)
        {
            yield return new WaitForSeconds(delay);

            float rand = Random.value;
            // One random value picks the signs of the position. At or below 0.5, x is positive;
            // from 0.25 to 0.75, z is positive. So 0.1 gives (+x, −z), 0.4 gives (+,+), 0.6 gives
            // (−,+) and 0.9 gives (−,−).
            bool randX = rand <= 0.5f;
            bool randZ = rand >= 0.25f && rand <= 0.75f;

            float randomPosX = Random.Range(0f, 35f);
            float randomPosZ = Random.Range(0f, 35f);
            // When both distances fall below 15, one of them is redrawn between 15 and 35, so the
            // player never spawns inside the central square where |x| and |z| are both under 15;
            // for example, x = 10 and z = 5 might become x = 20.
            if (randomPosX < 15 && randomPosZ < 15)
            {
                if (Random.value > 0.5f)
                {
                    randomPosX = Random.Range(15f, 35f);
                }
                else
                {
                    randomPosZ = Random.Range(15f, 35f);
                }
            }

            transform.position = new Vector3(randomPosX * (randX ? 1 : -1), 0, randomPosZ * (randZ ? 1 : -1));

            // Restores life, movement and the visible model, and clears the kill streak that
            // ShowDeathScreen used for its rewards.
            m_playerLife = m_maxPlayerLife;
            m_alive = true;
            controller.enabled = true;
            lifeKills = 0;
            rotationPivot.gameObject.SetActive(true);
            if (lifePivot)
            {
                lifePivot.gameObject.SetActive(true);
            }
            UpdateLifeBar();
            UpdateScores();

            Debug.Log("[PlayerManager] " + playerName + " renasceu em " + transform.position);
        }

        #endregion

        #region NETWORK SERIALIZE

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                //We own this player: send the others our data
                stream.SendNext(transform.position);
                // The same five values always go out in the same order; a missing animator sends
                // false so the reader still reads five values.
                stream.SendNext(animator != null && animator.GetBool("isRunning"));
                stream.SendNext(animator != null && animator.GetBool("Aiming"));
                stream.SendNext(rotationPivot.eulerAngles.y);
                stream.SendNext((int)currentWeapon);
            }
            else
            {
                //Network player, receive data
                currentPosition = (Vector3)stream.ReceiveNext();
                isMoving = (bool)stream.ReceiveNext();
                isAiming = (bool)stream.ReceiveNext();
                currentRotation = (float)stream.ReceiveNext();
                currentWeapon = (WeaponType)(int)stream.ReceiveNext();

                // The received flags reach the animators only when both exist; the position and
                // yaw are only stored in fields here.
                if (animator != null && bodyAnimator != null)
                {
                    animator.SetBool("isRunning", isMoving);
                    bodyAnimator.SetBool("isRunning", isMoving);
                    animator.SetBool("Aiming", isAiming);
                    bodyAnimator.SetBool("Aiming", isAiming);
                }
            }
        }
        #endregion
    }
}
