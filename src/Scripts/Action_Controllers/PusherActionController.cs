/*
 * Handles the local player in a physics-driven mode: aim and fire work as in
 * LocalActionController, but movement applies force to the Rigidbody instead of moving a
 * CharacterController. The weapon is holstered on every frame without aim input.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Prototype
{
	public class PusherActionController : BaseActionController
	{
		/// <summary>
		/// Set true whenever this controller fires in ShootWhileAiming or ShootOnAimRelease mode.
		/// </summary>
		public bool shooting;
		protected float aimPreviousMagnitude;
		private bool alreadyShot = true;

		protected override void OnUpdateIfAlive()
		{
			Vector3 aim = new Vector3(CrossPlatformInputManager.GetAxis("HorizontalRight"), 0f, CrossPlatformInputManager.GetAxis("VerticalRight"));
			playerManager.isAiming = aim != Vector3.zero && playerManager.canShoot;

			if (playerManager.isAiming )
			{
				aim = transform.TransformDirection(aim);
				playerManager.myWeapon.Draw();
				playerManager.RotationPivot.forward = aim;
				alreadyShot = false;
				if (playerManager.weaponActionType == PlayerManagerBase.WeaponActionType.ShootWhileAiming)
				{
					shooting = true;
					playerManager.myWeapon.Shot();
				}
				else if (playerManager.weaponActionType == PlayerManagerBase.WeaponActionType.ShootOnButtonPress)
				{
					if (CrossPlatformInputManager.GetButtonDown("Jump"))
					{
						playerManager.myWeapon.Shot();
					}
				}
			}
			else
			{
				if (playerManager.weaponActionType == PlayerManagerBase.WeaponActionType.ShootOnAimRelease && !alreadyShot)
				{
					alreadyShot = true;
					shooting = true;
					playerManager.myWeapon.Shot();
				}
				playerManager.myWeapon.Holster();
			}


			Vector3 moveDirection = new Vector3(CrossPlatformInputManager.GetAxis("Horizontal"), 0, CrossPlatformInputManager.GetAxis("Vertical"));
			playerManager.isMoving = moveDirection != Vector3.zero;
			if (playerManager.isMoving)
			{
				moveDirection = transform.TransformDirection(moveDirection);
				// Not normalized, so a full diagonal stick (length about 1.41) pushes harder than
				// a straight one.
				moveDirection *= playerManager.moveSpeed;

				playerManager.Animator.SetBool("isRunning", true);
				playerManager.BodyAnimator.SetBool("isRunning", true);
				if (!playerManager.isAiming)
				    playerManager.RotationPivot.forward = moveDirection;
				// Force is moveDirection × deltaTime × 100; with moveSpeed 5 on a full forward
				// stick that is 500 × deltaTime per frame.
				GetComponent<Rigidbody>().AddForce(moveDirection * Time.deltaTime * 100);
			}
			else
			{
				playerManager.Animator.SetBool("isRunning", false);
				playerManager.BodyAnimator.SetBool("isRunning", false);
			}
		}
	}
}
