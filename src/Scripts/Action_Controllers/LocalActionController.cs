/*
 * Handles the locally controlled player: each live frame it reads the right stick as aim and the
 * left stick as movement through CrossPlatformInputManager. Aiming points the rotation pivot and
 * fires according to weaponActionType. Movement goes through the CharacterController with its
 * center zeroed during the move and the height pinned to 0.15. After 10 s with no aim or move
 * input while canShoot is false, it starts PlayerManager.IdleAction; any later input stops that
 * coroutine and runs IdleCancel.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Prototype
{
	public class LocalActionController : BaseActionController
	{
		protected float aimPreviousMagnitude;
		private float idleTime;
		private float aimingTime;
		private Coroutine idleCoroutine;

		private Vector3 tempVec;
		/// <summary>
		/// Starts true so that releasing a stick the player never pushed does not fire in
		/// ShootOnAimRelease mode.
		/// </summary>
		private bool alreadyShot = true;

		protected override void OnUpdateIfAlive () {
			Vector3 aim = new Vector3(CrossPlatformInputManager.GetAxis("HorizontalRight"), 0f, CrossPlatformInputManager.GetAxis("VerticalRight"));
			// Aiming needs both a non-zero right stick and canShoot, so stick input is ignored
			// while shooting is disabled.
			playerManager.isAiming = aim != Vector3.zero && playerManager.canShoot;


			if(playerManager.isAiming)
			{
				idleTime = 0;
				if (idleCoroutine != null)
				{
					StopCoroutine(idleCoroutine);
					idleCoroutine = null;

					StartCoroutine(GetComponent<PlayerManager>().IdleCancel());
				}
				if (PlayerManager.onTutorial)
				{
					// In the tutorial, the first child of the player camera is hidden as soon as
					// the player aims.
					GetComponent<PlayerManager>().playerCamera.transform.GetChild(0).gameObject.SetActive(false);
				}
                // Converts the stick vector from this object's local space to world space before
                // it sets the pivot's facing.
                aim = transform.TransformDirection (aim);
				playerManager.myWeapon.Draw ();
				playerManager.RotationPivot.forward = aim;
				alreadyShot = false;

				if(playerManager.weaponActionType == PlayerManagerBase.WeaponActionType.ShootWhileAiming)
				{
					playerManager.myWeapon.Shot ();
				}
				else if(playerManager.weaponActionType == PlayerManagerBase.WeaponActionType.ShootOnButtonPress)
				{
					if(CrossPlatformInputManager.GetButtonDown("Jump"))
					{
						playerManager.myWeapon.Shot ();
						playerManager.myWeapon.Holster ();
					}
				}
            }
			else
			{
				// Fires once per aim release: alreadyShot is cleared on every aiming frame and set
				// again here.
				if(playerManager.weaponActionType == PlayerManagerBase.WeaponActionType.ShootOnAimRelease && !alreadyShot)
				{
					alreadyShot = true;
					playerManager.myWeapon.Shot ();
					playerManager.myWeapon.Holster ();
                    aimingTime = 0;
                }
			}


			Vector3 moveDirection = new Vector3(CrossPlatformInputManager.GetAxis("Horizontal"),0,CrossPlatformInputManager.GetAxis("Vertical"));
			playerManager.isMoving = moveDirection != Vector3.zero;
			if(playerManager.isMoving)
			{
				idleTime = 0;

                if (idleCoroutine != null)
                {
                    StopCoroutine(idleCoroutine);
                    idleCoroutine = null;

                    StartCoroutine(GetComponent<PlayerManager>().IdleCancel());
                }

				moveDirection = transform.TransformDirection (moveDirection);
                // Normalizing gives every stick deflection full speed. For example (0.3, 0, 0.4)
                // becomes length 1, so the step is moveSpeed per second.
                moveDirection.Normalize();
				moveDirection *= playerManager.moveSpeed;

                // The controller center is zeroed only for the Move call and then put back.
                tempVec = playerManager.CharacterController.center;
                playerManager.CharacterController.center = Vector3.zero;
                playerManager.CharacterController.Move(moveDirection * Time.deltaTime);
                // Distance is added only for the copy this client owns, at moveSpeed × deltaTime
                // per frame.
                if (playerManager.photonView.isMine)
                    playerManager.distanceWalked += moveDirection.magnitude * Time.deltaTime;
                playerManager.CharacterController.center = tempVec;
                transform.position = new Vector3(transform.position.x, 0.15f, transform.position.z);

				if (playerManager.Animator.isInitialized) {
						playerManager.Animator.SetBool ("isRunning", true);
					playerManager.BodyAnimator.SetBool("isRunning", true);
				}
				// While aiming, facing stays on the aim direction; otherwise it follows movement.
				if (!playerManager.isAiming)
				    playerManager.RotationPivot.forward = moveDirection;
            }
            else
            {
                if (playerManager.Animator.isInitialized)
                {
                    playerManager.Animator.SetBool("isRunning", false);
                    playerManager.BodyAnimator.SetBool("isRunning", false);
                }
            }

            if (!playerManager.isMoving && !playerManager.isAiming && GetComponent<PlayerManager>())
            {
                idleTime += Time.deltaTime;
                // idleCoroutine == null keeps the idle action from starting twice. Only 10 s of
                // continuous stillness counts, because any input sets idleTime back to 0.
                if (idleTime > 10 && idleCoroutine == null && !playerManager.canShoot)
                {
                    idleCoroutine = StartCoroutine(GetComponent<PlayerManager>().IdleAction());
                }
            }
		}
	}
}
