/*
 * Hurts players who enter the beam: any Player-tagged collider triggers the sound, and only the
 * owning client, or a view with no owner, applies TakeHit with this damage.
 */
using UnityEngine;

namespace Prototype
{
	public class Laser : MonoBehaviour
	{
		public int				damage;
		private AudioSource		audio;

		void Start()
		{
			audio = GetComponent<AudioSource>();
		}

		void Update()
		{
		
		}
	
		void OnTriggerEnter(Collider other)
		{
			if (other.tag == "Player")
			{
				audio.Play();
				if(other.GetComponent<PlayerManager>().photonView.isMine || other.GetComponent<PlayerManager>().photonView.owner == null)
				{
					other.GetComponent<PlayerManager>().TakeHit(PlayerManagerBase.WeaponType.Brain, null, damage);
				}
			}
		}
	}
}
