/*
 * Trigger pads that move an entering player to a random pad from otherTeleports, at that pad's x
 * and z with height 0.15. Both pads are switched off, and Update turns each back on after 0.1
 * seconds, so the arrival pad does not fire at once.
 */
using Prototype;
using UnityEngine;

namespace Prototype {
	public class ArenaTeleporter : MonoBehaviour
	{
		public ArenaTeleporter[] otherTeleports;
		public GameObject pole;
		public float inactiveTime;
		public bool active = true;

		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
			if(!active){
				inactiveTime += Time.deltaTime;
				if(inactiveTime > 0.1f){
					active = true;
					inactiveTime = 0;
				}
			}
		}

		private void OnTriggerEnter(Collider other) {
			if(active && other.tag == "Player"){
				ArenaTeleporter tp = otherTeleports[Random.Range(0, otherTeleports.Length)];
				active = false; tp.active = false;
				other.transform.position = new Vector3(tp.transform.position.x, 0.15f, tp.transform.position.z);
				// Only the locally owned, non-bot player adds to the teleport count.
				if(other.GetComponent<PlayerManager>().photonView.isMine && !other.GetComponent<PlayerManager>().isBot){
					BackendFacade.Instance.inventoryManager.TimesTeleported++;
				}
			}

			
		}
	}
}
