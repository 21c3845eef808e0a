/*
 * Moves the local runner from the left stick through the CharacterController, pins its height to 0
 * and turns the pivot to face its movement. Unlike LocalActionController, it has no aiming, no
 * shooting and no idle handling.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Prototype
{
	public class RunnerActionController : BaseActionController
	{
		protected override void OnUpdateIfAlive()
		{
			Vector3 moveDirection = new Vector3(CrossPlatformInputManager.GetAxis("Horizontal"), 0, CrossPlatformInputManager.GetAxis("Vertical"));
			playerManager.isMoving = moveDirection != Vector3.zero;
			if (playerManager.isMoving)
			{
				moveDirection = transform.TransformDirection(moveDirection);
				// Not normalized, so a diagonal stick moves about 1.41 times faster than a
				// straight one.
				moveDirection *= playerManager.moveSpeed;

				playerManager.CharacterController.Move(moveDirection * Time.deltaTime);

				transform.position = new Vector3(transform.position.x, 0, transform.position.z);
				playerManager.Animator.SetBool("isRunning", true);
				playerManager.BodyAnimator.SetBool("isRunning", true);

				playerManager.RotationPivot.forward = moveDirection;
			}
			else
			{
				playerManager.Animator.SetBool("isRunning", false);
				playerManager.BodyAnimator.SetBool("isRunning", false);
			}
		}
	}
}
