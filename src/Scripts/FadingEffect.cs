/*
 * Covers the screen with a CanvasGroup panel and fades it between opaque and clear, either when a
 * scene ends and the next one loads or while a player is moved to a new position. Start leaves the
 * panel fully opaque until Init runs FadeIn. Each FadeOut hides stickRig and hiddenItems, stops a
 * running FadeIn and fades back to opaque, and FadeIn shows them again when it finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

namespace Prototype
{
	public class FadingEffect : MonoBehaviour
	{
		public CanvasGroup fadePanel;
		public float fadeTime;
		public GameObject stickRig;
		public GameObject[] hiddenItems = new GameObject[0];
		private Coroutine fadeRoutine;

		// Use this for initialization
		void Start()
		{
			fadePanel.gameObject.SetActive(true);
			this.gameObject.SetActive(true);
			fadePanel.alpha = 1f;
		}

		public void Init()
		{
			// The handle is kept in fadeRoutine so that a later FadeOut can stop this fade-in
			// before it starts raising alpha.
			fadeRoutine = StartCoroutine ("FadeIn");
		}

		public void FadeAway(string nextScene)
		{
			fadePanel.gameObject.SetActive(true);
			this.gameObject.SetActive(true);
			StartCoroutine(FadeOut(nextScene));
		}

		public void FadeAway(Transform player, Vector3 position)
		{
			fadePanel.gameObject.SetActive(true);
			this.gameObject.SetActive(true);
			StartCoroutine(FadeOut(player, position));
		}

		IEnumerator FadeIn()
		{
			var alpha = 1f;
			
			while (alpha > 0f)
			{
				fadePanel.alpha = alpha;
				yield return new WaitForFixedUpdate();
				// Each step removes deltaTime / fadeTime, so fadeTime is roughly the fade length
				// in seconds; with fadeTime 2 and a 0.02 step, alpha drops 0.01 per wait.
				alpha -= (Time.deltaTime * 1f / fadeTime);
			}
			
			fadePanel.alpha = 0f;
			fadePanel.gameObject.SetActive(false);
			// Deactivating this object stops its coroutines, but the rest of this body still runs
			// because no yield follows.
			this.gameObject.SetActive(false);

			if(stickRig) stickRig.SetActive(true);
			foreach(var item in hiddenItems)
			{
				item.SetActive(true);
			}
		}

		IEnumerator FadeOut(string nextScene)
		{
			var tipGenerator = GetComponentInChildren<TipGenerator>();

			tipGenerator.NewTip();

			if(stickRig) stickRig.SetActive(false);
			foreach(var item in hiddenItems)
			{
				item.SetActive(false);
			}

			if (fadeRoutine != null)
				StopCoroutine (fadeRoutine);

			var alpha = 0f;

			while (alpha < 1f)
			{
				fadePanel.alpha = alpha;
				yield return new WaitForFixedUpdate();
				alpha += (Time.deltaTime * 1f / fadeTime);
			}

			fadePanel.alpha = 1f;

			var async = SceneManager.LoadSceneAsync (nextScene);

			while (!async.isDone) {
				yield return null;
			}
		}
		
		IEnumerator FadeOut(Transform player, Vector3 position)
		{
			stickRig.SetActive(false);
			foreach(var item in hiddenItems)
			{
				item.SetActive(false);
			}

			if (fadeRoutine != null)
				StopCoroutine (fadeRoutine);

			var alpha = 0f;

			while (alpha < 1f)
			{
				fadePanel.alpha = alpha;
				yield return new WaitForFixedUpdate();
				alpha += (Time.deltaTime * 1f / fadeTime);
			}

			fadePanel.alpha = 1f;
			player.position = position;

			fadeRoutine = StartCoroutine (FadeIn());
			PortalBehaviour.destinySet = false;
			player.GetComponent<LocalActionController> ().enabled = true;
		}
	}
}
