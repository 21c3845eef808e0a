/*
 * Runs a two-stage networked spike trap: the first player to step on it arms it, and the next
 * player to step on the armed trap is hit. A contact is acted on only by the client that owns the
 * touching player, or locally for a player with no owner, and it broadcasts RPCActivateTrap or
 * RPCTriggerTrap to all clients. TriggerTrap disables the victim's controls where that applies and
 * deals 50 damage. It then raises the spikes, holds them, lowers them and disarms the trap.
 * OnPhotonSerializeView also streams isActivated and isTriggered so the monitors match on every
 * client.
 */
using UnityEngine;
using System.Collections;

namespace Prototype
{
    public class TrapManager : Photon.MonoBehaviour, IPunObservable
    {
        /// <summary>
        /// isActivated is the armed state, shown by activatedMonitor versus disactivatedMonitor;
        /// isTriggered is true while a spike sequence runs and keeps a second one from starting.
        /// </summary>
        private bool isActivated;
        private bool isTriggered;
        public GameObject activatedMonitor;
        public GameObject disactivatedMonitor;
        public Transform spikesTransform;
        /// <summary>
        /// Seconds that isTriggered has stayed true, used by Update as a fallback reset.
        /// </summary>
        float timeTriggered;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (isTriggered)
            {
                timeTriggered += Time.deltaTime;

                // Fallback: TriggerTrap normally finishes in about 2.4 s (0.2 s up, 2 s hold, 0.2
                // s down), so a flag still set after 5 s is cleared here and the trap returns to
                // its disarmed look. A flag received through serialization with no coroutine
                // running on this client is one way this happens.
                if (timeTriggered > 5)
                {
                    spikesTransform.localPosition = new Vector3(0, -0.4f);
                    isTriggered = false;
                    isActivated = false;
                    activatedMonitor.SetActive(false);
                    disactivatedMonitor.SetActive(true);
                }
            }
            else
            {
                timeTriggered = 0;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if(other.tag == "Player")
            {  
                // Only the client owning the touching player reacts, so one contact sends one RPC
                // instead of one per client.
                if (other.GetComponent<PlayerManager>().photonView.isMine)
                {
                    if (isActivated)
                    {
                        photonView.RPC("RPCTriggerTrap", PhotonTargets.All, other.GetComponent<PlayerManager>().photonView.viewID);
                    }
                    else
                    {
                        photonView.RPC("RPCActivateTrap", PhotonTargets.All);
                        if (!other.GetComponent<PlayerManager>().isBot)
                        {
                            // Arming is counted in the inventory statistics only for human
                            // players.
                            BackendFacade.Instance.inventoryManager.TrapsActivated = BackendFacade.Instance.inventoryManager.TrapsActivated + 1;
                        }
                    }
                }
                else if (other.GetComponent<PlayerManager>().photonView.owner == null)
                {
                    // A player whose PhotonView has no owner is handled on this client directly,
                    // with no RPC.
                    if (isActivated)
                    {
                        StartCoroutine(TriggerTrap(other.GetComponent<PlayerManager>()));
                    }
                    else
                    {
                        RPCActivateTrap();
                    }
                }
            }
        }

        [PunRPC]
        public void RPCActivateTrap()
        {
            Debug.Log("trap ativado");
            isActivated = true;
            activatedMonitor.SetActive(true);
            disactivatedMonitor.SetActive(false);
        }

        [PunRPC]
        public void RPCTriggerTrap(int victimID)
        {
            Debug.Log("trap pisado");
            // victimID is the toucher's PhotonView ID, and each client looks up its own copy of
            // that player.
            StartCoroutine(TriggerTrap(PhotonView.Find(victimID).GetComponent<PlayerManager>()));
        }

        IEnumerator TriggerTrap(PlayerManager victim)
        {
            // A trigger that arrives while the spikes are already moving is ignored.
            if (!isTriggered)
            {
                // For a human victim, damage and the TrapsTriggered count happen only on the
                // victim's own client (or locally when it has no owner), so they are not repeated
                // on every client. A bot takes the hit on every client that runs this coroutine.
                // Other clients only play the animation reset and the spikes.
                if (!victim.isBot && victim.photonView.isMine)
                {
                    victim.GetComponent<LocalActionController>().enabled = false;
                    victim.TakeHit(PlayerManagerBase.WeaponType.Brain,null,50);
                    BackendFacade.Instance.inventoryManager.TrapsTriggered = BackendFacade.Instance.inventoryManager.TrapsTriggered + 1;
                }
                else if (victim.photonView.owner == null && !victim.isBot)
                {
                    victim.GetComponent<LocalActionController>().enabled = false;
                    victim.TakeHit(PlayerManagerBase.WeaponType.Brain,null,50);
                }
                else if (victim.isBot)
                {
                    victim.GetComponent<BotActionController>().enabled = false;
                    victim.TakeHit(PlayerManagerBase.WeaponType.Brain,null,50);
                }

                victim.animator.SetBool("Aiming", false);
                victim.bodyAnimator.SetBool("Aiming", false);
                victim.animator.SetBool("isRunning", false);
                victim.bodyAnimator.SetBool("isRunning", false);

                isTriggered = true;
                // The loop resumes after each fixed step, where Time.deltaTime is the fixed step,
                // so i reaches 1 after about 0.2 s of game time, for example ten steps at 0.02 s.
                for (float i = 0; i < 1; i += Time.deltaTime * 5)
                {
                    spikesTransform.localPosition = Vector3.Lerp(new Vector3(0, -0.4f, 0), new Vector3(0, 0, 0), i);
                    yield return new WaitForFixedUpdate();
                }
                yield return new WaitForSeconds(2);

                // The victim may have been destroyed during the wait. Unity's bool conversion is
                // false then, so controls are re-enabled only on a live victim.
                if (victim)
                {
                    if ((victim.photonView.isMine || victim.photonView.owner == null) && !victim.isBot)
                    {
                        victim.GetComponent<LocalActionController>().enabled = true;
                    }
                    else if (victim.isBot)
                    {
                        victim.GetComponent<BotActionController>().enabled = true;
                    }
                }

                for (float i = 0; i < 1; i += Time.deltaTime * 5)
                {
                    spikesTransform.localPosition = Vector3.Lerp(new Vector3(0, 0, 0), new Vector3(0, -0.4f, 0), i);
                    yield return new WaitForFixedUpdate();
                }
                isTriggered = false;
                isActivated = false;
                activatedMonitor.SetActive(false);
                disactivatedMonitor.SetActive(true);
            }
        }

        void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                // Values are written in this order, and the reads below must take them in the same
                // order.
                stream.SendNext(isActivated);
                stream.SendNext(isTriggered);

            }
            else
            {
                // Receivers update the monitors as soon as the value arrives; the isTriggered read
                // here feeds Update's 5-second fallback.
                isActivated = (bool)stream.ReceiveNext();
                activatedMonitor.SetActive(isActivated);
                disactivatedMonitor.SetActive(!isActivated);
                isTriggered = (bool)stream.ReceiveNext();

            }
        }
    }
}
