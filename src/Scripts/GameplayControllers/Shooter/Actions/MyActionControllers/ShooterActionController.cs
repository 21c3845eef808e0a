/*
 * Automatic shooting for a living player. Once shotCooldown has passed, it aims the player and
 * weapon at nearby colliders on targetLayer, sets the Aiming flags and fires. The cooldown resets
 * only after a shot, so without a target the search repeats every frame.
 */
using Prototype;
using UnityEngine;

namespace Prototype
{
    public class ShooterActionController : BaseActionController
    {
        public bool shooting;
        public float shotCooldown;
        public LayerMask targetLayer;
        public float aimAssistAngle;
        public float horizontalExtraAngle;

        bool alreadyShot = true;
        float shotTime;
        public float angleMod;
        public float angleAdjust;

        protected override void OnUpdateIfAlive()
        {
            shotTime += Time.deltaTime;
            if (shotTime > shotCooldown)
            {
                Vector3 playerWeaponPos = playerManager.myWeapon.weaponPositionPunch.position;
                // The 12-unit check gates the 9-unit query. A target between 9 and 12 units away
                // therefore leaves hasTarget false and clears Aiming.
                if (Physics.CheckSphere(transform.position, 12f, targetLayer))
                {
                    bool hasTarget = false;
                    Collider[] targets = Physics.OverlapSphere(transform.position, 9f, targetLayer);
                    foreach (Collider col in targets)
                    {
                        // Skips this player's own collider. When there are several targets, the
                        // last one in the array sets the final aim.
                        if (col != GetComponent<Collider>())
                        {
                            hasTarget = true;
                            Vector3 heading = col.transform.position - transform.position;
                            float dist = Vector3.Distance(col.transform.position, transform.position);
                            heading.Normalize();

                            playerManager.rotationPivot.forward = heading;
                            // Aims one unit above the target, with a random x offset of up to
                            // angleAdjust times the distance. For example, 0.05 at 4 units gives
                            // up to 0.2.
                            playerManager.myWeapon.weaponPositionPunch.forward = (((col.transform.position - playerManager.myWeapon.weaponPositionPunch.position) + Vector3.up + new Vector3(Random.value * angleAdjust * dist, 0, 0)).normalized);
                        }
                    }
                    playerManager.Animator.SetBool("Aiming", hasTarget);
                    playerManager.BodyAnimator.SetBool("Aiming", hasTarget);
                    if (hasTarget)
                    {
                        // The weapon position is read before re-aiming, and only the rotation
                        // quaternion's y and w are passed.
                        playerManager.Shot((int)playerManager.currentWeapon, playerWeaponPos.x, playerWeaponPos.y, playerWeaponPos.z,
                            playerManager.myWeapon.weaponPositionPunch.rotation.y,
                            playerManager.myWeapon.weaponPositionPunch.rotation.w);
                            shotTime = 0;
                    }
                }
            }
        }
    }
}
