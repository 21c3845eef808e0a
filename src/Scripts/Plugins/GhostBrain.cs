/*
 * A collectible brain that sits under a rotating container while held, and once released flies
 * along animation curves to a ground point where another player can pick it up. ReleaseToPos
 * detaches it and arms the free flight, which Update plays after a delay. OnTriggerEnter accepts
 * only free brains touched by a player other than the one set through SetPlayerManager, and
 * Collected then disables and destroys the brain.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Prototype
{
	public class GhostBrain : MonoBehaviour
	{
		public int				projectileDamage;
		public Transform		target;
		public bool				shouldOrbit;
		private PlayerManager	playerManager;
		private PlayerManagerBase.WeaponType	projectileType;

		[HideInInspector]
		public List<Vector3>	previousPositions;
		[HideInInspector]
		public List<Quaternion>	previousRotations;

		[HeaderAttribute("Smooth Follow")]
		public float	distance = 0.5f;
		public float	rotationDamping = 10.0f;
		protected Vector3 desiredPosition;
		protected Vector3 previousPosition;
		
		[HeaderAttribute("Orbit")]
		public float	radius = 1f;
		public float	radiusSpeed = 10.0f;
		public float	rotationSpeed = 125.0f;
		public float	alignToDirectionSpeed = 10.0f;
		protected Vector3 axis = Vector3.up;
		protected Vector3 relativePos;
		protected Quaternion rotation;

		private AudioSource	audio;

		[HeaderAttribute("Free")]
		public bool						free;
		public AnimationCurve			freePosYCurve = new AnimationCurve();
		public AnimationCurve			freePosXZCurve = new AnimationCurve();
		private Vector3					freePos;
		private Vector3					freeStartPos;
		private Vector3					freeEndPos;
		private float					freeTime;
		private float					freeSpeed;
		private float					freeDelay;

		public float					timeToVanish = 4;

		private bool isEnabled = true;

		public void SetPlayerManager(PlayerManager pPlayerManager)
		{
			playerManager	= pPlayerManager;
			projectileType	= PlayerManagerBase.WeaponType.Brain;
		}

		private void Awake()
		{
			audio = GetComponent<AudioSource>();
		}

		public void Move()
		{
		}

		public void ReleaseToPos(Vector3 pos, float speed, float delay, float duration)
		{
			// Detaching stops the rotating container from moving the brain, so from here on only
			// Update sets its position.
			transform.SetParent(null);
			free		= true;
			target		= null;
			freePos		= new Vector3();
			freeStartPos= transform.position;
			freeEndPos	= pos;
			freeTime	= 0f;
			freeSpeed	= speed;
			freeDelay	= delay;
			timeToVanish= duration;
			// Each release doubles the trigger radius, which widens the pickup area.
			GetComponent<SphereCollider>().radius *= 2;
		}

		private void Update()
		{
			if(free)
			{
				freeDelay -= Time.deltaTime;
				if(freeDelay <= 0)
				{
					// With speed 1, freeTime gains 2 per second, so the curves are sampled from 0
					// to 1 in half a second.
					freeTime += Time.deltaTime*2*freeSpeed;

					freePos.x = Mathf.Lerp(freeStartPos.x, freeEndPos.x, freePosXZCurve.Evaluate(freeTime));
					freePos.z = Mathf.Lerp(freeStartPos.z, freeEndPos.z, freePosXZCurve.Evaluate(freeTime));
					// Height is an offset added to the start height rather than an interpolation
					// between two heights.
					freePos.y = freeStartPos.y+freePosYCurve.Evaluate(freeTime);
					transform.position = freePos;

					if(freeTime >= 1)
					{
						Destroy(gameObject, timeToVanish);
					}
				}
			}
		}

		void OnTriggerEnter(Collider other)
		{
			if(isEnabled)
			{
				PlayerManager player = other.GetComponent<PlayerManager>();
				if(player != null && player != playerManager && free)
				{
					Collected(); // call first, to avoid infinite loop

					// Only the client that owns the player's photon view, or a view with no owner,
					// calls GetBrain.
					if(player.photonView.isMine || player.photonView.owner == null)
					{
						player.GetBrain();
					}
				}
			}
		}

		protected void Collected()
		{
			isEnabled = false;
			Destroy(gameObject, 0.1F);
		}
	}
}
