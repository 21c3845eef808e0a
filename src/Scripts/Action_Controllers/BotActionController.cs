/*
 * Drives an AI player each frame it is alive through an integer state machine held in
 * botBehaviourState. It wanders on random headings, scans layer-8 colliders for a target it scores
 * by life adjusted for weapon matchups, then chases, strafes and fires. When its own life drops to
 * 40% of maximum it instead roams for layer-9 objects whose utility mode is Health. Most
 * transitions add or subtract one from the state, so the numeric order of the BEHAVIOUR constants
 * is part of the logic. Timers are absolute Time.time deadlines shared between states, and every
 * move goes through the player manager's CharacterController with height pinned to 0.15.
 */
using UnityEngine;

namespace Prototype
{
	public class BotActionController : BaseActionController
	{
		private float botMoveInterval = 3f;
		private float botDetectionRange = 15;
		private bool attacking;
		private Vector3 moveDirection;
		private Transform nearbyHealth;
		private float randomDir;


		/// <summary>
		/// Because transitions use ++ and --, each state's neighbours come from these numbers. For
		/// example DETECTING_TARGET (2) falls back to FINDING_TARGET (1) to pick a new heading, and
		/// ATTACKING (3) steps to ATTACKING_WIDDLE (4) after each shot.
		/// </summary>
		private const int BEHAVIOUR_IDLE = 0;
		private const int BEHAVIOUR_FINDING_TARGET = 1;
		private const int BEHAVIOUR_DETECTING_TARGET = 2;
		private const int BEHAVIOUR_ATTACKING = 3;
		private const int BEHAVIOUR_ATTACKING_WIDDLE = 4;
		private const int BEHAVIOUR_START_LOOK_FOR_PICKUP = 5;
		private const int BEHAVIOUR_LOOK_FOR_PICKUP = 6;
		private const int BEHAVIOUR_FOLLOW_PICKUP = 7;


		[UnityEngine.Range(0.1f, 5f)]
		public float attackInterval = 1f;
		[UnityEngine.Range(0.1f, 5f)]
		public float attackDuration = 1f;
		[UnityEngine.Range(1f, 5f)]
		private float attackRange = 8f;
		/// <summary>
		/// Any value outside 0–7 is sent back to BEHAVIOUR_IDLE by the switch's default case.
		/// </summary>
		private int botBehaviourState;
		/// <summary>
		/// Absolute deadline, set to Time.time + botMoveInterval whenever a heading or target is
		/// chosen. It also drives the rotation Lerp factor.
		/// </summary>
		private float botTimer;
		private Quaternion botRotation;
		private float botCheckInterval;
		private Transform botTarget;
		public float attackCooldown;
		private float attackTimer;
		public LayerMask obstacleLayer;
		private float behaviourReportTime;

		protected override void OnUpdateIfAlive()
		{
			behaviourReportTime += Time.deltaTime;
			if (behaviourReportTime > 2f)
			{
				behaviourReportTime = 0;
			}
			RaycastHit hit;
			switch (botBehaviourState)
			{
				case BEHAVIOUR_IDLE:
					botBehaviourState++;
					if (playerManager.animator.isInitialized)
					{
						playerManager.animator.SetBool("isRunning", true);
						playerManager.bodyAnimator.SetBool("isRunning", true);
					}
					break;
				case BEHAVIOUR_FINDING_TARGET:
					// Sets a fresh wander deadline, a first scan 0.5 s from now and a random yaw,
					// then moves on to DETECTING_TARGET next frame.
					botTimer = Time.time + botMoveInterval;
					botCheckInterval = Time.time + 0.5f;
					botRotation = Quaternion.Euler(0, Random.value * 360, 0);
					botBehaviourState++;
					break;
				case BEHAVIOUR_DETECTING_TARGET:
					if (playerManager.animator.isInitialized)
					{
						playerManager.animator.SetBool("isRunning", true);
						playerManager.bodyAnimator.SetBool("isRunning", true);
					}
					playerManager.CharacterController.Move(playerManager.rotationPivot.forward * playerManager.moveSpeed * Time.deltaTime);
					transform.position = new Vector3(transform.position.x, 0.15f, transform.position.z);
					// The Lerp factor Time.time + botMoveInterval - botTimer is the seconds
					// elapsed since botTimer was set. For example 0.25 s later gives t = 0.25;
					// Lerp clamps at 1, so the turn toward botRotation finishes one second after
					// the deadline was reset.
					playerManager.rotationPivot.rotation = Quaternion.Lerp(playerManager.rotationPivot.rotation, botRotation, (Time.time + botMoveInterval - botTimer));
					// Probes 2 units along the intended heading against obstacleLayer only. A hit
					// drops back to FINDING_TARGET, which rolls a new random heading next frame.
					if (Physics.Raycast(transform.position, botRotation * Vector3.forward, out hit, 2,
						obstacleLayer))
					{
						Debug.Log("hit something, turning around" + botRotation);
						botBehaviourState--;
						break;
					}
					// After the first 0.5 s, the target scan repeats every 0.2 s.
					if (botCheckInterval < Time.time)
					{
						botCheckInterval = Time.time + 0.2f;
						int original = gameObject.layer;
						// The overlap mask holds only layer 8, so moving the bot onto layer 2
						// during the scan keeps its own collider out of the results. The original
						// layer is restored once the scan ends.
						gameObject.layer = 2;
						LayerMask detectionMask = 1 << 8;
						// Candidates must be nearer than 10 units, even though the sphere radius
						// is botDetectionRange (15).
						float smallestD = 10;
						if (Physics.CheckSphere(transform.position, botDetectionRange, detectionMask))
						{
							Collider[] cols = Physics.OverlapSphere(transform.position, botDetectionRange, detectionMask);
							// A candidate is accepted only when both nearer and lower-scored than
							// the last accepted one, so the result depends on collider order.
							int lastLife = 900;
							foreach (Collider col in cols)
							{
								float p = Vector3.Distance(transform.position, col.transform.position);
								int life = col.GetComponent<PlayerManagerBase>().playerLife;
								var myType = GetComponent<PlayerManagerBase>().currentWeapon;
								var enemyType = col.GetComponent<PlayerManagerBase>().currentWeapon;

								// Matchup cycle: Fire over Water, Water over Punch, Punch over
								// Fire. With enemy life 60, an advantage makes the score 120, a
								// different non-advantaged type makes it 30, and the same type
								// leaves it at 60.
								if ((myType == PlayerManagerBase.WeaponType.Fire && enemyType == PlayerManagerBase.WeaponType.Water) ||
								    (myType == PlayerManagerBase.WeaponType.Water && enemyType == PlayerManagerBase.WeaponType.Punch) ||
								    (myType == PlayerManagerBase.WeaponType.Punch && enemyType == PlayerManagerBase.WeaponType.Fire))
								{
									//has advantage
									life *= 2;
								}
								else if (myType != enemyType)
								{
									//has disadvantage
									life = (int)(life * 0.5f);
								}
								// Example: a first collider at 6 units with score 50 is taken; a
								// second at 4 units with score 70 is rejected because its score is
								// higher.
								if (p < smallestD && life < lastLife)
								{
									smallestD = p;
									botTarget = col.transform;
									lastLife = life;
								}
							}

							// botTarget is not cleared before the scan, so a target from an
							// earlier scan can still pass. The cooldown test passes once more than
							// attackInterval seconds have elapsed since attackTimer; with interval
							// 1 and attackTimer 10.0, the earliest shot is after 11.0.
							if (botTarget && (Time.time - attackTimer) / attackInterval > 1)
							{
								botRotation = Quaternion.LookRotation(botTarget.position - transform.position, Vector3.up);

								attacking = true;
								playerManager.myWeapon.Shot();
								if (playerManager.animator.isInitialized)
								{
									playerManager.Animator.SetBool("Aiming", true);
									playerManager.bodyAnimator.SetBool("Aiming", true);
								}
								attackTimer = Time.time;
								botTimer = Time.time + botMoveInterval;
								botBehaviourState++;
							}
						}
						gameObject.layer = original;
					}
					else if (botTimer < Time.time)
					{
						// No scan was due and the wander deadline has passed, so the bot goes back
						// to choose a new heading.
						botBehaviourState--;
					}
					else if (Physics.Raycast(transform.position + Vector3.up, playerManager.rotationPivot.forward, 1.5f) &&
					         botTimer < Time.time + botMoveInterval * 0.9f)
					{
						// Something lies within 1.5 units ahead at one unit above the feet, tested
						// on all layers. The second test passes once 0.1 × botMoveInterval (0.3 s)
						// has elapsed since the heading was set.
						botBehaviourState--;
					}
					break;
				case BEHAVIOUR_ATTACKING:
					// Threshold is 40% of MaxPlayerLife; with a maximum of 100, life 40 or less
					// switches to seeking health.
					if (playerManager.playerLife <= playerManager.MaxPlayerLife / 2.5f)
					{
						botBehaviourState = BEHAVIOUR_START_LOOK_FOR_PICKUP;
						break;
					}

					// The target must carry PlayerManager, not just PlayerManagerBase; otherwise
					// the bot returns to DETECTING_TARGET.
					if (botTarget.GetComponent<PlayerManager>() == null)
					{
						botBehaviourState--;
						break;
					}
					// A dead target, or one beyond half the detection range (7.5 units), clears
					// aiming and steps back. The rest of this case still runs for this frame.
					if (!botTarget.GetComponent<PlayerManager>().alive ||
					    Vector3.Distance(transform.position, botTarget.position) > botDetectionRange * 0.5f)
					{
						if (playerManager.animator.isInitialized)
						{
							playerManager.Animator.SetBool("Aiming", false);
							playerManager.BodyAnimator.SetBool("Aiming", false);
						}
						botBehaviourState--;
					}
					botRotation = Quaternion.LookRotation(botTarget.position - transform.position, Vector3.up);
					// Outside attackRange + 0.4 (8.4 with the field initializer) the bot closes
					// in; inside it, it strafes along rotationPivot.right scaled by randomDir.
					bool tooFar = Vector3.Distance(transform.position, botTarget.position) > attackRange + 0.4f;

					playerManager.rotationPivot.rotation = Quaternion.Lerp(playerManager.rotationPivot.rotation, botRotation, (Time.time + botMoveInterval - botTimer));
					if (playerManager.animator.isInitialized)
					{
						playerManager.animator.SetBool("isRunning", true);
						playerManager.BodyAnimator.SetBool("isRunning", true);
					}
					if (tooFar)
					{
						playerManager.CharacterController.Move(playerManager.rotationPivot.forward * playerManager.moveSpeed * Time.deltaTime);
					}
					else
					{
						playerManager.CharacterController.Move(playerManager.rotationPivot.right * randomDir * playerManager.moveSpeed * Time.deltaTime);
					}
					transform.position = new Vector3(transform.position.x, 0.15f, transform.position.z);
					// After a shot the state moves to ATTACKING_WIDDLE. Next frame that state
					// resets attackTimer to the current time and returns here, so the following
					// shot waits another attackInterval.
					if ((Time.time - attackTimer) / attackInterval > 1)
					{
						playerManager.myWeapon.Shot();
						attackTimer = Time.time + attackDuration;
						if (!tooFar)
						{
							// Draws randomDir in [-1, 1] and pushes small magnitudes out to 0.5:
							// 0.2 becomes 0.5, -0.3 becomes -0.5, 0.8 is kept. The value sets the
							// strafe speed and side until the next shot.
							randomDir = Random.value * 2 - 1;
							randomDir = randomDir > 0 && randomDir < 0.5f ? 0.5f : randomDir;
							randomDir = randomDir < 0 && randomDir > -0.5f ? -0.5f : randomDir;
						}
						botBehaviourState++;
						if (playerManager.animator.isInitialized)
						{
							playerManager.animator.SetBool("isRunning", false);
							playerManager.BodyAnimator.SetBool("isRunning", false);
						}
					}
					break;
				// One-frame state that restarts the attack cooldown and returns to ATTACKING.
				case BEHAVIOUR_ATTACKING_WIDDLE:
					attackTimer = Time.time;
					botBehaviourState--;
					break;
				// Sets new deadlines and a random heading. It clears botTarget so that following a
				// pickup starts only from a fresh health scan.
				case BEHAVIOUR_START_LOOK_FOR_PICKUP:
					botTimer = Time.time + botMoveInterval;
					botCheckInterval = Time.time + 0.1f;
					botRotation = Quaternion.Euler(0, Random.value * 360, 0);
					botBehaviourState++;
					botTarget = null;
					if (playerManager.animator.isInitialized)
					{
						playerManager.animator.SetBool("isRunning", true);
						playerManager.BodyAnimator.SetBool("isRunning", true);
					}
					break;
				case BEHAVIOUR_LOOK_FOR_PICKUP:
					playerManager.CharacterController.Move(playerManager.rotationPivot.forward * playerManager.moveSpeed * Time.deltaTime);
					transform.position = new Vector3(transform.position.x, 0.15f, transform.position.z);
					playerManager.rotationPivot.rotation = Quaternion.Lerp(playerManager.rotationPivot.rotation, botRotation, (Time.time + botMoveInterval - botTimer));
					if (Physics.Raycast(transform.position, botRotation * Vector3.forward, out hit, 2,
						obstacleLayer))
					{
						Debug.Log("hit something, turning around");
						botBehaviourState--;
						break;
					}
					// Finds the nearest layer-8 collider within 10 units; if one exists, the bot
					// turns toward it and advances to FOLLOW_PICKUP. If no health target has been
					// set by then, that state steps back here on its next frame.
					LayerMask playerMask = 1 << 8;
					float d = 10;
					Transform potentialTarget = null;
					if (Physics.CheckSphere(transform.position, botDetectionRange, playerMask))
					{
						Collider[] cols = Physics.OverlapSphere(transform.position, botDetectionRange, playerMask);
						foreach (Collider col in cols)
						{
							float p = Vector3.Distance(transform.position, col.transform.position);
							if (p < d)
							{
								d = p;
								potentialTarget = col.transform;
							}
						}
						if (potentialTarget)
						{
							botRotation = Quaternion.LookRotation(potentialTarget.position - transform.position, Vector3.up);
							playerManager.rotationPivot.rotation = Quaternion.Lerp(playerManager.rotationPivot.rotation, botRotation, (Time.time + botMoveInterval - botTimer));
							attacking = true;
							if (playerManager.animator.isInitialized)
							{
								playerManager.Animator.SetBool("Aiming", true);
								playerManager.bodyAnimator.SetBool("Aiming", true);
							}
							attackTimer = Time.time;
							botTimer = Time.time + botMoveInterval;
							botBehaviourState++;
						}
					}
					// Keeps firing on the attackInterval cooldown while retreating, and stops the
					// running animation when it does.
					if ((Time.time - attackTimer) / attackInterval > 1)
					{
						playerManager.myWeapon.Shot();
						attackTimer = Time.time + attackDuration;
						attackTimer = Time.time;
						if (playerManager.animator.isInitialized)
						{
							playerManager.animator.SetBool("isRunning", false);
							playerManager.BodyAnimator.SetBool("isRunning", false);
						}
					}
					// After the first 0.1 s, the health scan repeats every 0.5 s.
					if (botCheckInterval < Time.time)
					{
						botCheckInterval = Time.time + 0.5f;
						// Layer 9 holds the utilities. CheckSphere tests 30 units, but
						// OverlapSphere lists only those within botDetectionRange, and only those
						// nearer than 10 units are accepted.
						playerMask = 1 << 9;
						d = 10;
						if (Physics.CheckSphere(transform.position, 30f, playerMask))
						{
							Collider[] cols = Physics.OverlapSphere(transform.position, botDetectionRange, playerMask);
							bool healthutilities = false;
							foreach (Collider col in cols)
							{
								float p = Vector3.Distance(transform.position, col.transform.position);
								if (p < d && col.GetComponent<UtilityManager>().utilityMode == UtilityManager.UtilityMode.Health)
								{
									d = p;
									botTarget = col.transform;
									healthutilities = true;
								}
							}
							// The bot faces the pickup only if no player was found this frame, and
							// each successful scan extends the wander deadline.
							if (healthutilities)
							{
								if (!potentialTarget)
								{
									botRotation = Quaternion.LookRotation(botTarget.position - transform.position, Vector3.up);
								}
								botTimer = Time.time + botMoveInterval;
							}
						}
					}
					else if (botTimer < Time.time)
					{
						// Same heading-refresh rules as in DETECTING_TARGET: return to
						// START_LOOK_FOR_PICKUP for a new random heading.
						botBehaviourState--;
					}
					else if (Physics.Raycast(transform.position + Vector3.up, playerManager.rotationPivot.forward, 1.5f) &&
					         botTimer < Time.time + botMoveInterval * 0.9f)
					{
						botBehaviourState--;
					}
					break;
				case BEHAVIOUR_FOLLOW_PICKUP:

					// Uses an absolute life of 80 rather than a fraction of MaxPlayerLife.
					// Returning to IDLE restarts the whole hunt cycle.
					if (playerManager.m_playerLife >= (80))
					{
						botBehaviourState = BEHAVIOUR_IDLE;
						break;
					}
					else if (botTarget == null || botTarget.GetComponent<UtilityManager>().inactive)
					{
						// If the pickup is gone or inactive, the bot goes back to searching while
						// keeping its current heading and deadlines.
						botBehaviourState--;
						break;
					}
					botRotation = Quaternion.LookRotation(botTarget.position - transform.position, Vector3.up);
					playerManager.rotationPivot.rotation = Quaternion.Lerp(playerManager.rotationPivot.rotation, botRotation, (Time.time + botMoveInterval - botTimer));
					// Within 0.5 units of the pickup the bot stops moving and the running
					// animation turns off.
					bool far = Vector3.Distance(transform.position, botTarget.position) > 0.5f;
					if (playerManager.animator.isInitialized)
					{
						playerManager.animator.SetBool("isRunning", far);
						playerManager.bodyAnimator.SetBool("isRunning", far);
					}
					if (far)
						playerManager.CharacterController.Move(playerManager.rotationPivot.forward * playerManager.moveSpeed * Time.deltaTime);

					// Shorter 1-unit probe. On a hit it turns the heading 90° and skips the height
					// clamp this frame, but the next frame recomputes botRotation to face the
					// pickup.
					if (Physics.Raycast(transform.position, botRotation * Vector3.forward, out hit, 1,
						obstacleLayer))
					{
						Debug.Log("hit something, turning around");
						botRotation = Quaternion.Euler(0, botRotation.eulerAngles.y + 90, 0);
						break;
					}

					transform.position = new Vector3(transform.position.x, 0.15f, transform.position.z);
					break;
				default:
					// Catches any out-of-range state value and restarts the cycle.
					botBehaviourState = BEHAVIOUR_IDLE;
					break;
			}
		}
	}
}
