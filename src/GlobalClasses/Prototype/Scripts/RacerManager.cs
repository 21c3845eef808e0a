using UnityEngine;
using Lean.Localization;

namespace Prototype
{
    public class RacerManager : PlayerManagerBase, IPunObservable
    {
        #region COMPONENTS
        public Camera playerCamera;
        public Transform cameraPosition;
        #endregion

        private static bool raceOver = false;

        #region UNITY LIFETIME

        void Start()
        {
            raceOver = false;
            controller = GetComponent<CharacterController>();

            if (photonView.owner == null)
            {
                // Bot criado offline pelo MinigameManager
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

            GetComponent<RunnerBotActionController>().enabled = isBot;
            GetComponent<RunnerActionController>().enabled = !isBot && photonView.isMine;
            GetComponent<RemoteRunnerActionController>().enabled = !isBot && !photonView.isMine;
        }

        // A linha de chegada: quem chega primeiro avisa a todos
        void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Finish" && !raceOver)
            {
                if (isBot)
                {
                    RPCFinishRace();
                }
                else if (photonView.isMine)
                {
                    photonView.RPC("RPCFinishRace", PhotonTargets.All);
                }
            }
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

        #region RACE END

        [PunRPC]
        public void RPCFinishRace()
        {
            if (raceOver)
            {
                return;
            }
            raceOver = true;
            Debug.Log("[RacerManager] " + playerName + " cruzou a linha de chegada.");

            foreach (RacerManager racer in FindObjectsOfType<RacerManager>())
            {
                racer.ShowDeathScreen(racer == this);
            }
        }

        // Lógica dos placards :)
        private void ShowDeathScreen(bool winner)
        {
            GetComponent<RunnerBotActionController>().enabled = false;
            GetComponent<RunnerActionController>().enabled = false;
            if (animator)
            {
                animator.SetBool("isRunning", false);
                bodyAnimator.SetBool("isRunning", false);
            }

            if (isBot || !photonView.isMine)
            {
                return;
            }

            if (winner)
            {
                BackendFacade.Instance.inventoryManager.RaceWins++;
            }
            ShowMinigameResult(winner, MinigameManager.Instance.announcer, MinigameManager.Instance.victoryClip, MinigameManager.Instance.defeatClip);
        }

        #endregion

        #region NETWORK SERIALIZE

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(transform.position);
                stream.SendNext(isMoving);
                stream.SendNext(rotationPivot.eulerAngles.y);
            }
            else
            {
                currentPosition = (Vector3)stream.ReceiveNext();
                isMoving = (bool)stream.ReceiveNext();
                currentRotation = (float)stream.ReceiveNext();
                if (animator)
                {
                    animator.SetBool("isRunning", isMoving);
                    bodyAnimator.SetBool("isRunning", isMoving);
                }
            }
        }

        #endregion
    }
}
