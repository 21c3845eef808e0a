using UnityEngine;

namespace Prototype
{
	public class BaseActionController : MonoBehaviour
	{
		protected PlayerManagerBase playerManager;

		protected void Awake () {
			playerManager = GetComponent<PlayerManagerBase> ();
		}

		/// <summary>
		/// Dispatches each frame on playerManager.alive; subclasses override the two hooks rather
		/// than Update.
		/// </summary>
		void Update () {
			if(playerManager.alive)
				OnUpdateIfAlive();
			else
				OnUpdateIfDead();
		}
		/** Called if player is alive */
		protected virtual void OnUpdateIfAlive () {
		}
		/** called if player is dead */
		protected virtual void OnUpdateIfDead () {
		}

		protected virtual void OnUpdateRace() {
		}
	}
}
