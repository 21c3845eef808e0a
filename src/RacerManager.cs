/*
 * A race monkey. Start sets up the player and then enables exactly one of the three runner
 * controllers: the bot, local input, or the remote copy. The first racer whose trigger touches a
 * collider tagged Finish ends the race for every RacerManager in the scene. This stops them all,
 * and only the local player's copy gets paid and shown its result. OnPhotonSerializeView streams
 * position, movement and heading between clients.
 */
using UnityEngine;

namespace Prototype
{
    public class RacerManager : MinigamePlayer, IPunObservable
    {
        /// <summary>
        /// Static, so one flag is shared by all racers. Start resets it, so a new race begins open.
        /// Once it is set, later finish triggers and RPCs are ignored.
        /// </summary>
        private static bool raceOver = false;

        #region UNITY LIFETIME

        void Start()
        {
            raceOver = false;
            controller = GetComponent<CharacterController>();

            SetupPlayer();

            GetComponent<RunnerBotActionController>().enabled = isBot;
            GetComponent<RunnerActionController>().enabled = !isBot && photonView.isMine;
            GetComponent<RemoteRunnerActionController>().enabled = !isBot && !photonView.isMine;
        }

        // A linha de chegada: quem chega primeiro avisa a todos
        void OnTriggerEnter(Collider other)
        {
            // A bot ends the race only on this client. The local player sends the RPC to everyone
            // through the server. Remote copies do nothing here, because their owner's client
            // sends the RPC.
            if (other.tag == "Finish" && !raceOver)
            {
                if (isBot)
                {
                    RPCFinishRace();
                }
                else if (photonView.isMine)
                {
                    photonView.RPC("RPCFinishRace", PhotonTargets.AllBufferedViaServer);
                }
            }
        }

        #endregion

        #region RACE END

        [PunRPC]
        public void RPCFinishRace()
        {
            // This drops duplicate arrivals, such as a second racer's RPC landing after the first
            // one has ended the race.
            if (raceOver)
            {
                return;
            }
            raceOver = true;
            Debug.Log("[RacerManager] " + playerName + " cruzou a linha de chegada.");

            foreach (RacerManager racer in FindObjectsOfType<RacerManager>())
            {
                // Only the racer that ran this RPC is passed true; every other racer gets false.
                racer.ShowDeathScreen(racer == this);
            }
        }

        // Lógica dos placards :)
        private void ShowDeathScreen(bool winner)
        {
            // The bot and local controllers are switched off. The RemoteRunnerActionController is
            // not touched here.
            GetComponent<RunnerBotActionController>().enabled = false;
            GetComponent<RunnerActionController>().enabled = false;
            if (animator)
            {
                animator.SetBool("isRunning", false);
                bodyAnimator.SetBool("isRunning", false);
            }

            // Bots and remote copies stop running but get no payout and no screen.
            if (isBot || !photonView.isMine)
            {
                return;
            }

            if (winner)
            {
                // The win is counted before ShowMinigameResult, whose Save call follows.
                BackendFacade.Instance.inventoryManager.RaceWins++;
            }
            ShowMinigameResult(winner, MinigameManager.Instance.announcer, MinigameManager.Instance.victoryClip, MinigameManager.Instance.defeatClip);
        }

        #endregion

        #region NETWORK SERIALIZE

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // The write order is position, isMoving, then the pivot's y angle. The read branch
            // must use the same order and types.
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
