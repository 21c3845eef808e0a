/*
 * Moves a launched shot along its forward axis and resolves the first valid hit. Launch must run
 * first to set the owner and type and to reset the distance. Update adds speed × deltaTime each
 * frame and releases the shot once the distance passes range; at 15 units/s with a range of 12,
 * that takes about 0.8 s. A hit on a player other than the owner who is still alive goes one of
 * three ways. An ownerless shot is applied by the client that owns the target, an offline owner
 * applies it directly, and otherwise the owner's client sends VerifyHit with the target's
 * position.
 */
using UnityEngine;

namespace Prototype
{
    public class Projectile : MonoBehaviour
    {
        public PlayerManagerBase.WeaponType type;
        public float speed = 15.0f;
        public float range = 12.0f;
        public int damage = 10;

        private PlayerManagerBase owner;
        private float distance;

        public void Launch(PlayerManagerBase shooter, PlayerManagerBase.WeaponType weaponType)
        {
            owner = shooter;
            type = weaponType;
            distance = 0.0f;
        }

        void Update()
        {
            float step = speed * Time.deltaTime;
            transform.position += transform.forward * step;
            distance += step;

            if (distance > range)
            {
                Release();
            }
        }

        void OnTriggerEnter(Collider other)
        {
            PlayerManagerBase target = other.GetComponent<PlayerManagerBase>();
            if (target == null || target == owner || !target.alive)
            {
                return;
            }

            if (owner == null)
            {
                // Shot without shooter (DebugPanel.ShootMe): the client that owns the target applies it
                if (target.photonView.owner == null || target.photonView.isMine)
                {
                    target.TakeHit(type, null, damage);
                }
            }
            else if (owner.photonView.owner == null && !PhotonNetwork.connected)
            {
                target.TakeHit(type, owner.transform, damage);
            }
            else if (owner.photonView.isMine)
            {
                target.VerifyHit(target.photonView.owner, type, owner.photonView.viewID, damage, target.transform.position.x, target.transform.position.z);
            }

            // Any valid target stops the shot, even when this client applies nothing, as with a
            // shot owned by another connected client.
            Release();
        }

        private void Release()
        {
            // A shot parented under the pool goes back to the pool, and any other shot is
            // destroyed.
            if (ProjectilePool.Instance && transform.parent == ProjectilePool.Instance.transform)
            {
                ProjectilePool.Instance.PoolDestroy(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
