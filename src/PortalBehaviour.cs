/*
 * Acts as a portal trigger that stops the entering player's input and running animations, then
 * either fades to a scene or position or pushes the player back out. In the tutorial, only the
 * portal whose tutorialOrder matches PlayerManager.tutorialStatus lets the player through. Outside
 * the tutorial, offline portals go straight to the fade, while online ones first need a PlayFab
 * login and reachable internet. The static destinySet flag, reset in Start, lets only the first
 * accepted entry start a fade.
 */
using UnityEngine;
using System.Collections;

namespace Prototype
{
    [RequireComponent(typeof(AudioSource))]
    public class PortalBehaviour : MonoBehaviour
    {
        public string targetScene;
        public Vector3 targetPosition;
		public int tutorialOrder;
        public FadingEffect fading;
		public bool onlineScene = true;
		public int gameMode = 1;
        public static bool destinySet = false;

        private AudioSource audio;

        private void Start()
        {
            audio = GetComponent<AudioSource>();
            destinySet = false;
        }

        private void Update()
        {
        }

        private void OnTriggerEnter(Collider other)
		{
			// Only MovePlayerAway turns input back on, so on an accepted entry it stays off.
			other.GetComponent<LocalActionController>().enabled = false;
			PlayerManager playerManager = other.GetComponent<PlayerManager>();
			playerManager.animator.SetBool("isRunning", false);
			playerManager.bodyAnimator.SetBool("isRunning", false);

			if(PlayerManager.onTutorial)
			{
			    if(PlayerManager.tutorialStatus != tutorialOrder)
			    {
			        Debug.LogWarning("Wrong portal, follow the arrow to the right portal.");
					StartCoroutine(MovePlayerAway(other.transform));
			        
			        return;
			    }

			    audio.Play();
			    fading.FadeAway("05");
			    return;
			}

			if (!onlineScene) {
				if (gameMode > 0) {
					NetworkManager.gameMode = gameMode;
				}
				if (!destinySet) {
					// An empty targetScene means moving the player to targetPosition instead of
					// loading a scene.
					if (targetScene != string.Empty) {
						audio.Play ();
						fading.FadeAway (targetScene);
					} else {
						audio.Play ();
						fading.FadeAway (other.transform, targetPosition);
					}
					destinySet = true;
				}
				return;
			}

			if (!BackendFacade.Instance.loginManager.IsPlayFabLoggedIn()
				|| Application.internetReachability == NetworkReachability.NotReachable) 
			{
				Debug.LogWarning("No internet connection");
				StartCoroutine(MovePlayerAway(other.transform));

				return;
			}

			Debug.Log ("Connected to internet, connecting to photon...");

			if (gameMode > 0) {
				NetworkManager.gameMode = gameMode;
			}

			if (!destinySet) {
				if (targetScene != string.Empty) {
					audio.Play ();
					fading.FadeAway (targetScene);
				} else {
					audio.Play ();
					fading.FadeAway (other.transform, targetPosition);
				}
				destinySet = true;
			}
		}

		IEnumerator MovePlayerAway(Transform t)
		{
			t.GetComponent<PlayerManager>().animator.SetBool("isRunning", true);
			t.GetComponent<PlayerManager>().bodyAnimator.SetBool("isRunning", true);

			// Points from the portal centre at y 0 toward the player, so the push leads away from
			// the portal.
			Vector3 dir = t.position - new Vector3(transform.position.x, 0, transform.position.z);
			t.Find("Base").LookAt(t.position + dir);

			float timer = Time.time;
			var playerManager = t.GetComponent<PlayerManager>();
			// Loops for 0.5 seconds, moving along dir times 6 per second on each physics step and
			// holding y at 0.
			while(timer > Time.time - 0.5f)
			{
				playerManager.CharacterController.Move(dir * Time.deltaTime * 6);
				playerManager.transform.position = new Vector3(t.position.x, 0, t.position.z);
				yield return new WaitForFixedUpdate();
			}
				
			t.GetComponent<LocalActionController>().enabled = true;
		}
    }
}
