/*
 * Steers a runner bot across three lanes while moving it forward. Lanes are 0 (left), 1 (middle)
 * and 2 (right), at x -7.5, -4.5 and -1.5. On each live frame while not changing lanes, it casts 5
 * units along world +Z on hitLayer. A hit starts MoveLeft or MoveRight, and changingLanes blocks
 * further decisions until that coroutine reaches the next lane's x and updates currentLane.
 * testedLeft and testedRight remember which outer lane met a blocker, so the middle lane can pick
 * the other side.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Prototype
{
	public class RunnerBotActionController : BaseActionController
	{
		private int currentLane = 1;

		private bool testedRight = false;
		private bool testedLeft = false;
		private bool changingLanes = false;
		public LayerMask hitLayer;

		protected override void OnUpdateIfAlive()
		{
			if (!changingLanes)
			{
				RaycastHit hit;
				if (Physics.Raycast(transform.position, new Vector3(0, 0, 1), out hit, 5f, hitLayer))
				{
					// Hitting a MovingBoxBehaviour clears both marks, so the middle lane chooses
					// its direction at random again.
					if (hit.collider.GetComponent<MovingBoxBehaviour>())
					{
						testedLeft = false;
						testedRight = false;
					}
					switch (currentLane)
					{
						case 0:
							//left lane, mark left as tested and go right
							testedLeft = true;
							StartCoroutine(MoveRight());
							changingLanes = true;
							break;
						case 1:
							if (!testedLeft && !testedRight)
							{
								//haven't reached dead end anywhere (we're on middle lane), so go random way
								if (UnityEngine.Random.value > 0.5f)
								{
									StartCoroutine(MoveLeft());
								}
								else
								{
									StartCoroutine(MoveRight());
								}
							}
							else if (testedRight)
							{
								//right is occupied so go left
								StartCoroutine(MoveLeft());
								testedRight = false;
							}
							else if (testedLeft)
							{
								//left is occupied so go right
								StartCoroutine(MoveRight());
								testedLeft = false;
							}
							else
							{
								Debug.LogError("Both Lanes are marked as tested, resetting tested booleans");
								testedLeft = false;
								testedRight = false;
							}
							changingLanes = true;
							break;
						case 2:
							//right lane, mark right as tested and go left
							testedRight = true;
							StartCoroutine(MoveLeft());
							changingLanes = true;
							break;
					}
				}
				else
				{
					Move(new Vector3(0, 0, 1));
				}
			}
		}

		IEnumerator MoveLeft()
		{
			// Target x is the center of the lane to the left: from lane 1 it is -7.5 + 0 × 3 =
			// -7.5. The loop steps once per fixed update until the bot passes that x.
			while (this.transform.position.x > -7.5f + (currentLane - 1) * 3)
			{
				Move(new Vector3(-0.7f, 0, 0.7f));
				yield return new WaitForFixedUpdate();
			}
			currentLane--;
			changingLanes = false;
		}

		IEnumerator MoveRight()
		{
			while (this.transform.position.x < -7.5f + (currentLane + 1) * 3)
			{
				Move(new Vector3(0.7f, 0, 0.7f));
				yield return new WaitForFixedUpdate();
			}
			currentLane++;
			changingLanes = false;
		}

		/// <summary>
		/// Each step moves moveSpeed × deltaTime along the local-space direction. The diagonal
		/// (±0.7, 0, 0.7) used by the lane coroutines keeps the bot moving forward while it slides
		/// sideways.
		/// </summary>
		private void Move(Vector3 moveDirection)
		{
			moveDirection = transform.TransformDirection(moveDirection);
			moveDirection *= playerManager.moveSpeed;

			playerManager.CharacterController.Move(moveDirection * Time.deltaTime);

			transform.position = new Vector3(transform.position.x, 0, transform.position.z);
			playerManager.Animator.SetBool("isRunning", true);
			playerManager.BodyAnimator.SetBool("isRunning", true);

			playerManager.RotationPivot.forward = moveDirection;
		}
	}
}
