/*
 * Fires the owner's current weapon with a cooldown and a simple aim assist, and switches the
 * aiming pose and the weapon's direction arrow. Shot picks the muzzle pivot for the current
 * weapon. It turns the player and all three pivots toward a nearby layer-8 collider close to the
 * facing direction, then hands position and rotation to PlayerManagerBase.Shot. Draw and Holster
 * set the Aiming animator flags and the arrow, with Holster delaying the pose change by half a
 * second.
 */
using System.Collections;
using UnityEngine;

namespace Prototype
{
    public class Weapon : MonoBehaviour
    {
        /// <summary>
        /// Time.time of the last accepted shot. CoolDown resets it to 0, so the next shot passes
        /// once Time.time exceeds coolDownTime.
        /// </summary>
        private float lastShotTime;
        public Transform weaponPositionFire;
        public Transform weaponPositionPunch;
        public Transform weaponPositionWater;
        public float coolDownTime = 1.0f;
        public float aimAssistAngle;
        public float horizontalExtraAngle;
        private PlayerManagerBase playerManager;
        private Coroutine holsterCR;


        void Awake()
        {
            playerManager = GetComponent<PlayerManagerBase>();
        }

        public void Shot()
        {
            if (Time.time - lastShotTime > coolDownTime)
            {
                lastShotTime = Time.time;
                // Without a ProjectilePool instance nothing fires, but the cooldown has already
                // been consumed.
                if (ProjectilePool.Instance)
                {
                    Vector3 shotPosition;
                    switch (playerManager.currentWeapon)
                    {
                        case PlayerManagerBase.WeaponType.Fire:
                            shotPosition = weaponPositionFire.position; break;
                        case PlayerManagerBase.WeaponType.Water:
                            shotPosition = weaponPositionWater.position; break;
                        case PlayerManagerBase.WeaponType.Punch:
                            shotPosition = weaponPositionPunch.position; break;
                        default:
                            shotPosition = weaponPositionPunch.position; break;
                    }
                    // Bit 8 limits the search to colliders on layer 8 within 12 units.
                    LayerMask mask = (1 << 8);

                    if (Physics.CheckSphere(transform.position, 12, mask))
                    {
                        Collider[] hitColliders = Physics.OverlapSphere(transform.position, 12, mask);
                        foreach (Collider c in hitColliders)
                        {
                            // The shooter's own collider is skipped.
                            if (c != GetComponent<Collider>())
                            {
                                Vector3 targetPosition = c.transform.position - transform.position;
                                float distance = Vector3.Distance(c.transform.position, transform.position);
                                targetPosition.Normalize();
                                float dynamicExtraAngle = Mathf.Abs(horizontalExtraAngle * targetPosition.x);

                                // Unit vectors are compared by straight-line distance, so the
                                // threshold is a chord length. It grows with aimAssistAngle and
                                // with horizontalExtraAngle scaled by the sideways part of the
                                // direction. Example: aimAssistAngle 10, no extra, distance 12
                                // gives 10/168 ≈ 0.06, about 3.4 degrees. Each match overwrites
                                // the last, so the final qualifying collider wins.
                                if (Vector3.Distance(targetPosition, playerManager.rotationPivot.forward) < (aimAssistAngle + dynamicExtraAngle) / (180 - distance))
                                {
                                    playerManager.rotationPivot.forward = targetPosition;
                                    // Adding Vector3.up aims the pivots one unit above the
                                    // target's position.
                                    weaponPositionFire.forward = (c.transform.position - (weaponPositionFire.position) + Vector3.up).normalized;
                                    weaponPositionWater.forward = (c.transform.position - (weaponPositionWater.position) + Vector3.up).normalized;
                                    weaponPositionPunch.forward = (c.transform.position - (weaponPositionPunch.position) + Vector3.up).normalized;
                                }
                            }
                        }
                    }

                    // Sends the weapon type as an int, the muzzle position, and the y and w
                    // components of the punch pivot's rotation quaternion.
                    playerManager.Shot((int)playerManager.currentWeapon, shotPosition.x, shotPosition.y, shotPosition.z, weaponPositionPunch.rotation.y, weaponPositionPunch.rotation.w);
                }
            }
        }

        public void Draw()
        {
            // Cancels a pending holster, so a quick re-draw isn't undone by that coroutine's
            // delayed Aiming reset.
            if (holsterCR != null)
                StopCoroutine(holsterCR);

            playerManager.Animator.SetBool("Aiming", true);
            playerManager.BodyAnimator.SetBool("Aiming", true);
            SetArrowActive(true);
        }

        public void Holster()
        {
            SetArrowActive(false);
            if (holsterCR != null)
                StopCoroutine(holsterCR);
            holsterCR = StartCoroutine(HolsterCooldown());
        }

        IEnumerator HolsterCooldown()
        {
            yield return new WaitForSeconds(.5f);
            playerManager.Animator.SetBool("Aiming", false);
            playerManager.BodyAnimator.SetBool("Aiming", false);
        }

        public void CoolDown()
        {
            lastShotTime = 0;
        }

        protected void SetArrowActive(bool active)
        {
            // All three are hidden first so at most one shows; a type outside the three cases
            // leaves all of them hidden.
            weaponPositionPunch.gameObject.SetActive(false);
            weaponPositionFire.gameObject.SetActive(false);
            weaponPositionWater.gameObject.SetActive(false);

            switch (playerManager.currentWeapon)
            {
                case PlayerManagerBase.WeaponType.Punch:
                    weaponPositionPunch.gameObject.SetActive(active);
                    break;
                case PlayerManagerBase.WeaponType.Fire:
                    weaponPositionFire.gameObject.SetActive(active);
                    break;
                case PlayerManagerBase.WeaponType.Water:
                    weaponPositionWater.gameObject.SetActive(active);
                    break;
                default:
                    break;
            }
        }
    }
}
