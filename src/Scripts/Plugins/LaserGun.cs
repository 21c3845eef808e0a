/*
 * Blinks the laser by flipping its active state each time the timer passes interval seconds, and
 * shares the timer and state over Photon so other clients match its phase.
 */
using UnityEngine;

namespace Prototype
{
	public class LaserGun : MonoBehaviour
	{
		float timer;
		public GameObject laser;
		public float interval;
		public int damage;

		// Use this for initialization
		void Start()
		{
			timer = 0;
		}
	
		// Update is called once per frame
		void Update()
		{
			timer += Time.deltaTime;
			if (timer > interval)
			{
				if(laser)
				{
					laser.SetActive(!laser.activeSelf);
				}
				
				timer = 0;
			}
		}
		
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.isWriting)
			{
				stream.SendNext(timer);
				stream.SendNext(laser.activeSelf);
			}
			else if(stream.isReading)
			{
				// Values are read in the order they were written: the timer first, then the active
				// flag.
				timer = (float)stream.ReceiveNext();
				laser.SetActive((bool)stream.ReceiveNext());
			}
		}
	}
}
