/*
 * Works as a tutorial pickup: a player standing in it for one second gets this spot's weapon, and
 * a radial clock shows the progress. Entering starts Countdown, and leaving cancels it and hides
 * the clock. If the swap completes at tutorial step 1, the spot pauses the player behind an
 * explanation panel, sets the three target players' life and reveals the next target. It also
 * advances the static tutorialStatus so that setup runs only once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Prototype
{
    [RequireComponent(typeof(AudioSource))]
    public class TutorialWeaponSpot : MonoBehaviour
    {
        /// <summary>
        /// Time.time when the current countdown began; the fill fraction is measured from it.
        /// </summary>
        private float countdownTimer;
        private Image timerClock;
        private IEnumerator coroutine;
        private PlayerManager currentPlayer;
        public PlayerManagerBase.WeaponType utilityType;

        public PlayerManager strongType;
        public PlayerManager sameType;
        public PlayerManager weakType;

        public GameObject attackDemo;

        AudioSource audio;

        [Header("Itens do tutorial")]
        public Transform nextTarget;
        public GameObject explanationPanel;
        public Text textAdvantage;
        public Text textDisadvantage;
        public Text tutorialText;

        void Start()
        {
            audio = GetComponent<AudioSource>();

            // The clock stays hidden and empty until someone enters; its color follows the weapon
            // type, and any other type keeps yellow.
            transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
            timerClock = transform.Find("TimerPivot/TimerCanvas/TimerBG/TimerClock").GetComponent<Image>();
            timerClock.fillAmount = 0;
            timerClock.color = Color.yellow;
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

        // Update is called once per frame
        void Update()
        {

        }

        IEnumerator Countdown()
        {
            transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 1;
            float duration = 1.0f;
            // Fill is the elapsed fraction of one second, so 0.5 s after entry the clock is half
            // full; the loop ends once a full second has passed.
            while ((Time.time - countdownTimer) / duration < 1.0f)
            {
                float percentage = ((Time.time - countdownTimer) / duration);
                timerClock.fillAmount = percentage;
                yield return new WaitForFixedUpdate();
            }
            audio.Play();

            currentPlayer.WeaponChange(utilityType);

            // The advantage text follows a cycle (fire beats punch, water beats fire, punch beats
            // water) and is chosen in Portuguese or English by the current language.
            if(utilityType == PlayerManagerBase.WeaponType.Fire)
            {
                if (Lean.Localization.LeanLocalization.CurrentLanguage == "Portuguese")
                    textAdvantage.text = "Sua arma é forte contra soco!";
                else
                    textAdvantage.text = "Your weapon is strong against punch!";
            }

            if (utilityType == PlayerManagerBase.WeaponType.Water)
            {
                if (Lean.Localization.LeanLocalization.CurrentLanguage == "Portuguese")
                    textAdvantage.text = "Sua arma é forte contra fogo!";
                else
                    textAdvantage.text = "Your weapon is strong against fire!";
            }

            if (utilityType == PlayerManagerBase.WeaponType.Punch)
            {
                if (Lean.Localization.LeanLocalization.CurrentLanguage == "Portuguese")
                    textAdvantage.text = "Sua arma é forte contra água!";
                else
                    textAdvantage.text = "Your weapon is strong against water!";
            }

            // tutorialStatus is static and shared, and incrementing it below makes this step-1
            // setup run once across all spots.
            if (PlayerManager.tutorialStatus == 1)
            {
                currentPlayer.GetComponent<LocalActionController>().enabled = false;
                explanationPanel.SetActive(true);
                GameManager.Instance.StickRig.SetActive(false);

                // The player's controls come back only when the panel's button is clicked, and the
                // same click turns on the attack demo.
                explanationPanel.GetComponentInChildren<Button>().onClick.AddListener(delegate { currentPlayer.GetComponent<LocalActionController>().enabled = true; attackDemo.SetActive(true); });

                PlayerManager.tutorialStatus++;

                if (Lean.Localization.LeanLocalization.CurrentLanguage == "Portuguese")
                    tutorialText.text = "Ataque os macacos inimigos.";
                else
                    tutorialText.text = "Attack the enemy monkeys.";

                strongType.m_playerLife = 40;
                sameType.m_playerLife = 40;
                weakType.m_playerLife = 80;

                nextTarget.gameObject.SetActive(true);
            }

            timerClock.fillAmount = 0;
            transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
        }

        void OnTriggerEnter(Collider col)
        {
            // A countdown starts only when the entering player does not already hold this weapon;
            // the collider is expected to carry a PlayerManager.
            if (col.GetComponent<PlayerManager>().currentWeapon != utilityType)
            {
                currentPlayer = col.GetComponent<PlayerManager>();
                countdownTimer = Time.time;
                coroutine = Countdown();
                StartCoroutine(coroutine);
            }
        }

        void OnTriggerExit(Collider col)
        {
            // Only a layer-8 collider that is the player being counted for cancels the countdown;
            // any other exit leaves it running.
            if (col.gameObject.layer == 8)
            {
                if (col.GetComponent<PlayerManager>() == currentPlayer)
                {
                    currentPlayer = null;

                    timerClock.fillAmount = 0;
                    transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
                    if (coroutine != null)
                    {
                        StopCoroutine(coroutine);
                    }
                }
            }
        }
    }
}
