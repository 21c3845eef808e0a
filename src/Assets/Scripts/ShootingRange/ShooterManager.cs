using UnityEngine;
using Lean.Localization;

namespace Prototype
{
    public class ShooterManager : PlayerManagerBase
    {
        #region COMPONENTS
        public Camera playerCamera;
        public Transform cameraPosition;
        #endregion

        public int playerKills = 0;
        private static bool gameOver = false;

        #region UNITY LIFETIME

        void Start()
        {
            gameOver = false;
            myWeapon = GetComponent<Weapon>();

            if (photonView.owner == null)
            {
                // Bot criado offline pelo TargetShootingManager
                isBot = true;
                RPCAssembleMonkey(itemIds);
            }
            else
            {
                if (photonView.owner.NickName != string.Empty)
                {
                    playerName = photonView.owner.NickName;
                }
                else
                {
                    playerName = "Cézar " + photonView.ownerId;
                }

                if (photonView.isMine)
                {
                    for (int i = 0; i < 7; i++)
                    {
                        itemIds[i] = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[(InventoryManager.SlotId)(i + 1)].Split('_')[1]);
                    }
                    RPCAssembleMonkey(itemIds);
                    photonView.RPC("RPCAssembleMonkey", PhotonTargets.AllBufferedViaServer, itemIds);

                    if (playerCamera != null)
                    {
                        SetCamera();
                    }

                    RespawnScreen = Instantiate(RespawnScreenPrefab);
                    RespawnScreen.SetActive(false);
                }
            }
            playerNameUI.text = playerName;

            GetComponent<ShooterActionController>().enabled = isBot || photonView.isMine;
        }

        #endregion

        public void SetCamera()
        {
            playerCamera.transform.parent = cameraPosition;
            playerCamera.transform.localPosition = new Vector3(0f, 0f, 0f);
            playerCamera.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        }

        [PunRPC]
        public void RPCAssembleMonkey(int[] itemIds)
        {
            if (MEM == null)
            {
                GameObject equipment = Instantiate(Resources.Load("SpecialEquipment/" + itemIds[6]) as GameObject, transform.position, transform.rotation) as GameObject;
                equipment.transform.parent = RotationPivot;

                animator = equipment.GetComponent<Animator>();

                MEM = equipment.GetComponent<MonkeyEquipmentManager>();
                MEM.playerManager = this;
                MEM.NetworkAssemble(itemIds);
            }
        }

        #region Mensagem de kill

        // Enviada pelo TargetShootingManager.KillMessage quando o tiro deste macaco acerta um alvo
        void EnemyKilled()
        {
            if (gameOver)
            {
                return;
            }
            playerKills++;
            Debug.Log("[ShooterManager] " + playerName + " acertou um alvo: " + playerKills + " / 10");
            StartCoroutine(TargetShootingManager.Instance.UpdateScoreTable());

            if (playerKills >= 10)
            {
                gameOver = true;
                foreach (ShooterManager shooter in FindObjectsOfType<ShooterManager>())
                {
                    shooter.ShowDeathScreen(shooter == this);
                }
            }
        }

        #endregion

        // Lógica dos placards :)
        private void ShowDeathScreen(bool winner)
        {
            GetComponent<ShooterActionController>().enabled = false;
            if (animator)
            {
                animator.SetBool("Aiming", false);
                bodyAnimator.SetBool("Aiming", false);
            }

            if (isBot || !photonView.isMine)
            {
                return;
            }

            if (winner)
            {
                BackendFacade.Instance.inventoryManager.TargetGameWins++;
            }
            ShowMinigameResult(winner, TargetShootingManager.Instance.announcer, TargetShootingManager.Instance.victoryClip, TargetShootingManager.Instance.defeatClip);
        }
    }
}
