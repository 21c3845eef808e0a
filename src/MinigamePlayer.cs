/*
 * Shared base for a minigame's monkey. SetupPlayer uses the photon view's owner to decide whether
 * this copy is an offline bot, the local player or another client's copy, names it, and builds its
 * model through RPCAssembleMonkey. Only the local player sends its equipped item ids as a buffered
 * RPC, so copies on other clients, including clients that join later, assemble the same monkey.
 * Only the local player gets the camera and the respawn screen. Subclasses later call
 * ShowMinigameResult, which pays out, saves and shows the outcome on that screen, so it needs the
 * local path of SetupPlayer to have run first.
 */
using UnityEngine;
using Lean.Localization;

namespace Prototype
{
    // O macaco de um minigame (corrida, tiro ao alvo): o bot, o jogador local ou a cópia de outro cliente
    public class MinigamePlayer : PlayerManagerBase
    {
        #region COMPONENTS
        public Camera playerCamera;
        public Transform cameraPosition;
        #endregion

        protected void SetupPlayer()
        {
            // A view with no owner counts as a bot. It assembles only on this client, from
            // whatever itemIds already holds, and sends no RPC.
            if (photonView.owner == null)
            {
                // Bot criado offline pelo MinigameManager ou pelo TargetShootingManager
                isBot = true;
                RPCAssembleMonkey(itemIds);
            }
            else
            {
                // An empty nickname falls back to a name built from the owner id; for example,
                // owner 2 gives "Cézar 2".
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
                    itemIds = EquippedItemIds();
                    // The model is built locally first. The buffered RPC also reaches this client
                    // through the server, but by then MEM is set, so that second call does
                    // nothing.
                    RPCAssembleMonkey(itemIds);
                    photonView.RPC("RPCAssembleMonkey", PhotonTargets.AllBufferedViaServer, itemIds);

                    if (playerCamera != null)
                    {
                        SetCamera();
                    }

                    // The respawn screen exists only on the local player's copy, and
                    // ShowMinigameResult reads it, so bots and remote copies must never reach that
                    // method.
                    RespawnScreen = Instantiate(RespawnScreenPrefab);
                    RespawnScreen.SetActive(false);
                }
            }
            // Every case, including bots, ends here, so the name label is always written.
            playerNameUI.text = playerName;
        }

        public void SetCamera()
        {
            // The camera is parented to the mount and its local pose is zeroed, so it sits exactly
            // at cameraPosition and follows it.
            playerCamera.transform.parent = cameraPosition;
            playerCamera.transform.localPosition = new Vector3(0f, 0f, 0f);
            playerCamera.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        }

        [PunRPC]
        public void RPCAssembleMonkey(int[] itemIds)
        {
            // This guard lets repeated calls, such as the local call followed by the echoed RPC,
            // build the model only once.
            if (MEM == null)
            {
                // Element 6 of itemIds chooses the prefab under Resources/SpecialEquipment, so the
                // array needs at least seven entries. The model is placed at this object's pose
                // and then hung under RotationPivot.
                GameObject equipment = Instantiate(Resources.Load("SpecialEquipment/" + itemIds[6]) as GameObject, transform.position, transform.rotation);
                equipment.transform.parent = RotationPivot;

                animator = equipment.GetComponent<Animator>();

                MEM = equipment.GetComponent<MonkeyEquipmentManager>();
                MEM.playerManager = this;
                // The whole array goes to the equipment manager, which dresses the model with the
                // other items.
                MEM.NetworkAssemble(itemIds);
            }
        }

        // O fim do minigame, pago como no PusherManager e mostrado na tela de respawn
        protected void ShowMinigameResult(bool winner, AudioSource announcer, AudioClip victoryClip, AudioClip defeatClip)
        {
            // The panel comes from the respawn screen created in SetupPlayer for the local player.
            DeathPanelManager panel = RespawnScreen.GetComponent<DeathPanelManager>();
            if (winner)
            {
                // A win pays 50 coins and 15 experience, and the inventory is saved. The text
                // below shows those two amounts.
                BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 50, null);
                BackendFacade.Instance.inventoryManager.Experience += 15;
                BackendFacade.Instance.inventoryManager.Save();

                panel.deathMessage.text = "\n+50\n\n+15";
                panel.killerInfo.color = new Color32(0, 255, 2, 255);
                // Only the exact string "Portuguese" switches the text; any other language gets
                // English.
                if (LeanLocalization.CurrentLanguage == "Portuguese")
                {
                    panel.killerInfo.text = "Você venceu!";
                }
                else
                {
                    panel.killerInfo.text = "YOU WIN!";
                }
                announcer.clip = victoryClip;
            }
            else
            {
                // A loss gives no coins and 5 experience. The text shows 0 and +5.
                BackendFacade.Instance.inventoryManager.Experience += 5;
                BackendFacade.Instance.inventoryManager.Save();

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
                announcer.clip = defeatClip;
            }
            announcer.Play();

            // The clip plays and the screen shows only after the panel has been filled.
            RespawnScreen.SetActive(true);
        }
    }
}
