/*
 * Acts as a networked map pickup: after a player stands in it, it either swaps that player's
 * weapon or refills their life. Start picks a random mode and type when none is set, colors the
 * progress clock, and can place the pickup at a random spot away from the center. An entry on this
 * client starts Countdown, and leaving or the player dying cancels it. A used health pickup hides,
 * waits respawnTime in Respawn and reappears elsewhere. OnPhotonSerializeView shares model
 * visibility, the inactive flag and whether a player is using it, and reading clients run
 * NetworkCountdown to mirror the clock.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Prototype
{
    [RequireComponent(typeof(AudioSource))]
    public class UtilityManager : Photon.MonoBehaviour, IPunObservable
    {
        private float countdownTimer;
        private Image timerClock;
        private IEnumerator coroutine;
        private IEnumerator netCoroutine;
        /// <summary>
        /// True while a used health pickup waits to respawn; it blocks new use and exit handling.
        /// </summary>
        private bool m_Inactive;
        public enum UtilityMode { None, Weapon, Health };

        public UtilityMode utilityMode;
        public PlayerManagerBase.WeaponType utilityType;
        public GameObject modelUtility;
        public bool randomStartPosition;

        public bool inactive
        {
            get
            {
                return m_Inactive;
            }
        }

        [Range(1, 10)]
        public float weaponDuration = 2;
        [Range(1, 20)]
        public float respawnTime = 5;

        [Header("Limits for X Axis Position:")]
        public Vector2 randomPosX = new Vector2(15,35);
        [Header("Limits for Z Axis Position:")]
        public Vector2 randomPosZ = new Vector2(15,35);


        private PlayerManager currentPlayer;
        /// <summary>
        /// True while a countdown runs on this client; this is the value serialized to drive the
        /// clocks on other clients.
        /// </summary>
        private bool hasPlayer;

        AudioSource audio;

        void Start()
        {
            audio = GetComponent<AudioSource>();

            transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
            timerClock = transform.Find("TimerPivot/TimerCanvas/TimerBG/TimerClock").GetComponent<Image>();
            timerClock.fillAmount = 0;
            if (utilityMode == UtilityMode.None)
            {
                // Integer Random.Range excludes the upper bound, so this yields 1 or 2 (Weapon or
                // Health), each about half the time. A weapon type is then one of the enum values
                // 0, 1 or 2.
                utilityMode = (UtilityMode)UnityEngine.Random.Range(1, 3);
                if (utilityMode == UtilityMode.Weapon)
                {
                    utilityType = (PlayerManagerBase.WeaponType)UnityEngine.Random.Range(0, 3);
                }
            }
            timerClock.color = Color.yellow;
            if (utilityMode == UtilityMode.Weapon)
            {
                if (utilityType == PlayerManagerBase.WeaponType.Fire)
                {
                    timerClock.color = Color.red;
                }
                if (utilityType == PlayerManagerBase.WeaponType.Water)
                {
                    timerClock.color = Color.blue;
                }
                if (utilityType == PlayerManagerBase.WeaponType.Punch)
                {
                    timerClock.color = Color.green;
                }
            }

            if (randomStartPosition && !PlayerManager.onTutorial)
            {
                float firstRandom = UnityEngine.Random.value;
                bool positiveX = false;
                bool positiveZ = false;

                // One roll picks the quadrant, each about a quarter of the time: up to 0.25 gives
                // +X/−Z, 0.25–0.5 gives +X/+Z, 0.5–0.75 gives −X/+Z, and above 0.75 gives −X/−Z.
                positiveX = (firstRandom <= 0.5f);

                positiveZ = (firstRandom >= 0.25f && firstRandom <= 0.75f);

                // Each axis gets a magnitude from 0 to 35. The check below rerolls one axis into
                // 15–35, keeping the pickup out of the 15 by 15 square at the center. Example:
                // roll 0.6, X 8, Z 10, and X rerolled to 20 gives (−20, 0, 10).
                float randomX = UnityEngine.Random.Range(0f, 35f);
                float randomZ = UnityEngine.Random.Range(0f, 35f);
                if (randomX < 15 && randomZ < 15) // If the Utility generates too close to the center, disorganize it by a (+)
                {
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        randomX = UnityEngine.Random.Range(15f, 35f);
                    }
                    else
                    {
                        randomZ = UnityEngine.Random.Range(15f, 35f);
                    }
                }

                transform.position = new Vector3(randomX * (positiveX ? 1 : -1), 0, randomZ * (positiveZ ? 1 : -1));
            }
        }


        IEnumerator Countdown()
        {
            transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 1;
            // Health keeps duration 0, and the duration != 0 test ends the loop at once, so a
            // health pickup is used on entry. Weapons fill over weaponDuration: with 2 s, the fill
            // is 0.25 after 0.5 s.
            float duration = 0;
            if (utilityMode == UtilityMode.Weapon)
            {
                duration = weaponDuration;
            }
        
            while ((Time.time - countdownTimer) / duration < 1.0f && duration != 0)
            {
                // If the player dies mid-countdown, the state resets and the coroutine ends
                // without granting anything.
                if (!currentPlayer.alive)
                {
                    currentPlayer = null;
                    this.hasPlayer = false;
                    timerClock.fillAmount = 0;
                    transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
                    StopCoroutine(coroutine);
                    yield break;
                }
                float percentage = ((Time.time - countdownTimer) / duration);
                timerClock.fillAmount = percentage;
                yield return new WaitForFixedUpdate();
            }
            // Health refills life, hides the model and marks the pickup inactive until Respawn
            // brings it back.
            if (utilityMode == UtilityMode.Health)
            {
                currentPlayer.LifeRefill();
                modelUtility.SetActive(false);
                m_Inactive = true;
                StartCoroutine(Respawn());
            }
            else
            {
                currentPlayer.WeaponChange(utilityType);
            }
            // Clearing these lets the next entry start a new countdown and tells other clients,
            // through hasPlayer, to stop their clock.
            currentPlayer = null;
            this.hasPlayer = false;
            audio.Play();

            timerClock.fillAmount = 0;
            transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
        }

        /// <summary>
        /// Mirror of Countdown for reading clients, started from OnPhotonSerializeView; it only
        /// displays progress and never grants anything. It reads countdownTimer and currentPlayer,
        /// which only this client's own trigger events set. With currentPlayer null, it hides the
        /// clock and ends.
        /// </summary>
        IEnumerator NetworkCountdown()
        {
            transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 1;
            float duration = 0;
            if (utilityMode == UtilityMode.Weapon)
            {
                duration = weaponDuration;
            }

            while ((Time.time - countdownTimer) / duration < 1.0f && duration != 0)
            {
                if (currentPlayer == null)
                {
                    timerClock.fillAmount = 0;
                    transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
                    StopCoroutine(coroutine);
                    yield break;
                }
                float percentage = ((Time.time - countdownTimer) / duration);
                timerClock.fillAmount = percentage;
                yield return new WaitForFixedUpdate();
            }

            audio.Play();
            timerClock.fillAmount = 0;
            transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
        }

        IEnumerator Respawn()
        {
            // Waits respawnTime seconds of game time, checked each fixed step, then shows the
            // model and relocates it using the same quadrant rule as Start.
            float timerRespawn = Time.time + respawnTime;
            while (timerRespawn > Time.time)
            {
                yield return new WaitForFixedUpdate();
            }
            m_Inactive = false;
            modelUtility.SetActive(true);

            float firstRandom = UnityEngine.Random.value;
            bool positiveX = false;
            bool positiveZ = false;

            positiveX = (firstRandom <= 0.5f);

            positiveZ = (firstRandom >= 0.25f && firstRandom <= 0.75f);

            float randomX = UnityEngine.Random.Range(0f, 35f);
            float randomZ = UnityEngine.Random.Range(0f, 35f);
            if (randomX < 15 && randomZ < 15) // If the Utility generates too close to the center, disorganize it by a (+)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    randomX = UnityEngine.Random.Range(15f, 35f);
                }
                else
                {
                    randomZ = UnityEngine.Random.Range(15f, 35f);
                }
            }

            transform.position = new Vector3(randomX * (positiveX ? 1 : -1), 0, randomZ * (positiveZ ? 1 : -1));
        }

        void OnTriggerEnter(Collider col)
        {
            // Only layer-8 colliders count, and only while the pickup is idle and active; the
            // collider is expected to carry a PlayerManager.
            if (col.gameObject.layer == 8 && currentPlayer == null && !m_Inactive && !hasPlayer)
            {
                bool inUse = false;
                if (utilityMode == UtilityMode.Health)
                {
                    inUse = true;
                }
                else
                {
                    // A weapon pickup ignores a player who already holds its type, while a health
                    // pickup accepts anyone.
                    if (utilityType != col.GetComponent<PlayerManager>().currentWeapon)
                    {
                        inUse = true;
                    }
                }
                if (inUse)
                {
                    currentPlayer = col.GetComponent<PlayerManager>();
                    this.hasPlayer = true;
                    countdownTimer = Time.time;
                    coroutine = Countdown();
                    StartCoroutine(coroutine);
                }
            }
            else if(col.tag == "Barrier")
            {
                // A Barrier-tagged collider, reached when the player branch above doesn't apply,
                // schedules a relocation after respawnTime; the model isn't hidden first.
                StartCoroutine(Respawn());
            }
        }

        void OnTriggerExit(Collider col)
        {
            // Exits are ignored while the pickup is inactive, so a used health pickup's state is
            // left alone.
            if (col.gameObject.layer == 8 && !m_Inactive)
            {
                if (col.GetComponent<PlayerManager>() == currentPlayer)
                {
                    currentPlayer = null;
                    this.hasPlayer = false;
                    timerClock.fillAmount = 0;
                    transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
                    if (coroutine != null)
                    {
                        StopCoroutine(coroutine);
                    }
                }
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                // Values are written in this order, and the reads below must take them in the same
                // order.
                stream.SendNext(modelUtility.activeSelf);
                stream.SendNext(this.m_Inactive);
                stream.SendNext(this.hasPlayer);

            }
            else
            {
                this.modelUtility.SetActive((bool)stream.ReceiveNext());

                this.m_Inactive = (bool)stream.ReceiveNext();

                this.hasPlayer = (bool)stream.ReceiveNext();
                // netCoroutine marks a running mirror: it starts when hasPlayer arrives true and
                // is stopped and cleared when false arrives. It isn't cleared when
                // NetworkCountdown ends by itself, so a new mirror waits until a false value has
                // arrived.
                if (this.hasPlayer && this.netCoroutine == null)
                {
                    this.netCoroutine = this.NetworkCountdown();
                    base.StartCoroutine(this.netCoroutine);
                }
                else if (!this.hasPlayer && this.netCoroutine != null)
                {
                    base.StopCoroutine(this.netCoroutine);
                    this.netCoroutine = null;
                }
            }
        }
    }
}
