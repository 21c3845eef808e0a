/*
 * Runs a developer panel that F10 shows and hides. While it is visible, each frame looks up the
 * local player, closes the panel again if there is none, and redraws a text summary of that player
 * and the backend inventory. The public methods act as button handlers, and most of them do
 * nothing until a local player has been found. They fire a projectile at that player, kill it or a
 * debug bot, change its brain count, load or save the inventory, step through weapons, open the
 * shop scene or wipe saved preferences.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Prototype
{
	public class DebugPanel : MonoBehaviour
	{
		public GameObject canvas;
		public GameObject debugBot;
		public GameObject projectile;
		public PlayerManager playerManager;
		public Text inventoryText;

		void Start()
		{
		}

		void Update()
		{
			if (Input.GetKeyDown (KeyCode.F10)) {
				canvas.SetActive (!canvas.activeSelf);
			}

			// FindPlayer runs before the visibility update, so the panel cannot stay open without
			// a local player; ShowInventory then fills the text from that player.
			if (canvas.activeSelf) {
				FindPlayer ();
				canvas.SetActive (playerManager != null);
				ShowInventory ();
			}
		}

		private void FindPlayer()
		{
			if (playerManager == null) {
				// The search runs only while no player is cached. The first PlayerManager whose
				// PhotonView belongs to this client is kept, and later frames reuse it.
				PlayerManager[] pm = (UnityEngine.Object.FindObjectsOfType<PlayerManager> ());

				foreach (var player in pm) {
					if (player.GetComponent<PhotonView> ().isMine) {
						playerManager = player;

						break;
					}
				}
			} 
		}

		public void ShootMe()
		{
			if (playerManager) {
				// The projectile appears 5 units ahead along the pivot's forward axis and is
				// turned 180 degrees in yaw, so it faces back toward the player.
				GameObject newProjectile = Instantiate (
					projectile, 
					playerManager.transform.position + playerManager.rotationPivot.forward * 5f, 
					Quaternion.Euler(0f, playerManager.rotationPivot.eulerAngles.y - 180f, 0f));
			}
		}

		public void KillMe()
		{
			if (playerManager) {
				playerManager.TakeHit (PlayerManagerBase.WeaponType.Fire, null, 999);
			}
		}

		public void AddBrain()
		{
			if (playerManager) {
				playerManager.gameObject.GetComponentInChildren<GhostBrainManager> ().AddBrain ();
			}
		}

		public void LoseBrains()
		{
			if (playerManager) {
				playerManager.gameObject.GetComponentInChildren<GhostBrainManager> ().LoseBrains ();
			}
		}

		public void KillBot()
		{
			if (debugBot) {
				debugBot.GetComponent<PlayerManager> ().TakeHit (PlayerManagerBase.WeaponType.Fire, null, 999);
			}
		}

		public void ShowInventory()
		{
			if (playerManager) {
				inventoryText.text = 
					"Instância:                     \n" +
					playerManager.playerName + "\n" +
					"Arma = " + playerManager.currentWeapon.ToString () + "(" + (int)playerManager.currentWeapon + ")" +
					"\n\n" +
					"PlayFabId:" +
					"\n" +
					BackendFacade.Instance.loginManager.PlayFabId +
					"\n\n" +
					"InventoryManager:        \n" +
					(BackendFacade.Instance.inventoryManager.IsModified ? "MODIFIED" : "SAVED") + "\n" +
					(BackendFacade.Instance.inventoryManager).ToString() + "" +
					"";
			} else {
				inventoryText.text = "";

			}
		}
			
		public void Login()
		{
		}

		public void LoadInventory()
		{
			if (playerManager) {
				BackendFacade.Instance.inventoryManager.Load (null);
			}
		}

		public void SaveInventory()
		{
			if (playerManager) {
				BackendFacade.Instance.inventoryManager.Save ();
			}
		}

		public void CicleWeapon()
		{
			if (playerManager) {
				BackendFacade.Instance.inventoryManager.WeaponId++;
				
				// Wraps by comparing the numeric value with the count of enum members: with N
				// members, N-1 plus one reaches N and resets to Water.
				if ((int)BackendFacade.Instance.inventoryManager.WeaponId >= System.Enum.GetValues (typeof(PlayerManagerBase.WeaponType)).Length) {
					BackendFacade.Instance.inventoryManager.WeaponId = PlayerManagerBase.WeaponType.Water;
				}

				ShowInventory ();
			}
		}
			
		public void GoToShop()
		{
			UnityEngine.SceneManagement.SceneManager.LoadScene ("Shop");
		}

		public void ClearPlayerPrefs()
		{
			PlayerPrefs.DeleteAll ();
		}
	}
}
