/*
 * Moves a networked shooting-range target along its local right axis at speed units per second and
 * destroys it once its x passes 20. A hit checked in VerifyHit is sent by RPC to all clients,
 * where the first one plays the sound and the "Acertou" trigger, credits the attacker through
 * TargetShootingManager.KillMessage and turns off the collider.
 */
using UnityEngine;

namespace Prototype
{
    public class TargetBehaviour : PlayerManagerBase, IPunObservable
    {
        public float speed;
        private bool destroyed = false;
        private AudioSource audio;
        public bool isTarget;
        public bool logSerializeViewWrite = false;
        public bool logSerializeViewRead = false;

        void Update()
        {
            transform.position += transform.right * Time.deltaTime * speed;
            if (transform.position.x > 20) Destroy(gameObject);
        }

        void Start()
        {
            audio = GetComponent<AudioSource>();
        }

        public override void VerifyHit(PhotonPlayer target, WeaponType weaponType, int attackerId, int damage, float xPos, float zPos)
        {
            if (PhotonView.Find(attackerId) != null)
            {
                photonView.RPC("RPCLifeDamage", PhotonTargets.All, weaponType, PhotonView.Find(attackerId).gameObject.GetPhotonView().viewID, damage);
            }
        }

        [PunRPC]
        public void RPCLifeDamage(WeaponType weapon, int attackerID, int damage = 10)
        {
            // An attacker ID of int.MaxValue is ignored, and destroyed lets only the first hit
            // count.
            if (attackerID != int.MaxValue && !destroyed)
            {
                audio.Play();
                TargetShootingManager.KillMessage(PhotonView.Find(attackerID).transform);
                GetComponentInChildren<Animator>().SetTrigger("Acertou");
                GetComponent<Collider>().enabled = false;
                destroyed = true;
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {

        }
    }
}
