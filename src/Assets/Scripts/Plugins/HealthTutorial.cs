/*
 * Runs a one-time heal step in a tutorial. When a layer-8 collider whose PlayerManager has less
 * than full life enters the trigger, that player is stored and a coroutine starts. The coroutine
 * refills the player's life, plays this object's sound, activates the next step, advances the
 * shared tutorial status, sets a localized prompt and destroys this object. When that same player
 * leaves the trigger, it is cleared, the timer is hidden and the coroutine is stopped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Prototype
{
	[RequireComponent(typeof(AudioSource))]
	public class HealthTutorial : MonoBehaviour
	{
		public GameObject nextStep;
		public Text tutorialText;
		private float 						countdownTimer;
		private Image						timerClock;
		private IEnumerator					coroutine;
		private PlayerManager				currentPlayer;

		private AudioSource					audio;
	
		// Use this for initialization
		void Start ()
		{
			audio = GetComponent<AudioSource>();
			
			Transform timerContainer = transform.Find("TimerPivot/TimerCanvas/TimerBG");
			// The timer background starts hidden and the clock starts empty; both are reset the
			// same way on exit.
			timerContainer.GetComponent<CanvasGroup>().alpha = 0;

			Transform t = transform.Find("TimerPivot/TimerCanvas/TimerBG/TimerClock");
			timerClock = t.GetComponent<Image>();
			timerClock.fillAmount = 0;
			timerClock.color = Color.yellow;
		}
		
		// Update is called once per frame
		void Update ()
		{

		}

		IEnumerator Countdown()
		{
			currentPlayer.LifeRefill();
			audio.Play();
			
			nextStep.SetActive(true);
			PlayerManager.tutorialStatus++;
			
			if(Lean.Localization.LeanLocalization.CurrentLanguage == "Portuguese")
			{	tutorialText.text = "Escolha uma arma."; }
			else
			{	tutorialText.text = "Choose a weapon."; }
			
			// Destroy is deferred to the end of the frame, so the resets below still run in this
			// call.
			Destroy(this.gameObject);
			
			currentPlayer = null;
			timerClock.fillAmount = 0;
			transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
			yield return new WaitForFixedUpdate();
		}
		
		void OnTriggerEnter(Collider col)
		{
			if(col.gameObject.layer == 8 && currentPlayer == null)
			{
				bool shouldCount = false;
				
				// Players at full life, such as 100 of a maximum of 100, do not start the step.
				if(col.GetComponent<PlayerManager>().playerLife < col.GetComponent<PlayerManager>().MaxPlayerLife)
					shouldCount = true;
				
				if(shouldCount)
				{
					currentPlayer	= col.GetComponent<PlayerManager>();
					countdownTimer	= Time.time;
					coroutine		= Countdown ();
					StartCoroutine(coroutine);
				}
			}
		}
		
		void OnTriggerExit(Collider col)
		{
			if(col.gameObject.layer == 8 && col.GetComponent<PlayerManager>() == currentPlayer)
			{
				currentPlayer = null;
				timerClock.fillAmount = 0;
				transform.Find("TimerPivot/TimerCanvas/TimerBG").GetComponent<CanvasGroup>().alpha = 0;
				
				if(coroutine != null)
					StopCoroutine(coroutine);
			}
		}
	}
}
