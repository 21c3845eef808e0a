/*
 * Places a collectible brain at a random spot, lets a player take it, hides it for respawnTime
 * seconds and then places it again. Clients are kept in step through a buffered RPC and Photon
 * serialization. Placement picks a quadrant from one random value and a distance of 0 to 35 on
 * each axis, and pushes one axis out to 15 or more when both fall below 15. A local player's touch
 * sends RPCBrainTaken through the server, while a player with no network owner is handled on the
 * spot. Touching a barrier moves the brain again at once.
 */
using UnityEngine;

namespace Prototype
{
	public class FreeBrain : Photon.MonoBehaviour, IPunObservable
	{
		public float respawnTime;
		private float timeDisabled = 0;
		private bool disabled = false;

		// Use this for initialization
		void Start()
		{
			float rand = Random.value;
			bool randX = false;
			bool randZ = false;

			// Below 0.25 gives +X and -Z, 0.25 to 0.5 gives +X and +Z, 0.5 to 0.75 gives -X and
			// +Z, and above 0.75 gives -X and -Z. For example, rand 0.6 with X 10 and Z 8 has both
			// under 15, so one is re-rolled, say Z to 20, giving (-10, 1, 20).
			randX = rand <= 0.5f;
			randZ = rand >= 0.25f && rand <= 0.75f;

			float randomPosX = Random.Range(0f,35f);
			float randomPosZ = Random.Range(0f,35f);
			if(randomPosX < 15 && randomPosZ < 15)
			{
				if(Random.value > 0.5f){
					randomPosX= Random.Range(15f,35f);
				}else{
					randomPosZ= Random.Range(15f,35f);
				}
			}

			this.transform.position = new Vector3(randomPosX*(randX? 1 : -1), 1, randomPosZ*(randZ? 1 : -1));
		}
		
		// Update is called once per frame
		void Update()
		{
			if (disabled) {
				timeDisabled += Time.deltaTime;

				if (timeDisabled > respawnTime) {
					float rand = Random.value;
					bool randX = false;
					bool randZ = false;

					randX = rand <= 0.5f;
					randZ = rand >= 0.25f && rand <= 0.75f;

					float randomPosX = Random.Range(0f,35f);
					float randomPosZ = Random.Range(0f,35f);
					if(randomPosX < 15 && randomPosZ < 15)
					{
						if(Random.value > 0.5f){
							randomPosX= Random.Range(15f,35f);
						}else{
							randomPosZ= Random.Range(15f,35f);
						}
					}

					this.transform.position = new Vector3(randomPosX*(randX? 1 : -1), 1, randomPosZ*(randZ? 1 : -1));
					disabled = false;
					timeDisabled = 0;
				}
			}
		}

		[PunRPC]
		public void RPCBrainTaken(int playerId)
		{
			// The disabled check lets only the first of several buffered or competing calls count.
			// Only the client that owns the taker runs GetBrain, and every client parks the brain
			// at (1000, 1000, 0).
			if (!disabled) {
				var player = PhotonView.Find (playerId).gameObject.GetComponent<PlayerManager> ();

				if (player.photonView.isMine) {
					player.GetBrain ();
				}
				transform.position = new Vector3(1000,1000);
				disabled = true;
			}
		}

		void OnTriggerEnter(Collider other)
		{
			if (other.tag == "Player") {
				var playerManager = other.GetComponent<PlayerManager>();

				if (playerManager.photonView.isMine) {
					photonView.RPC("RPCBrainTaken", PhotonTargets.AllBufferedViaServer, playerManager.photonView.viewID);
				} else if (playerManager.photonView.owner == null) {
					other.GetComponent<PlayerManager>().GetBrain();
					transform.position = new Vector3(1000,1000);
					disabled = true;
				}
			}else if(other.tag == "Barrier"){
				float rand = Random.value;
				bool randX = false;
				bool randZ = false;

				randX = rand <= 0.5f;
				randZ = rand >= 0.25f && rand <= 0.75f;

				float randomPosX = Random.Range(0f,35f);
				float randomPosZ = Random.Range(0f,35f);
				if(randomPosX < 15 && randomPosZ < 15)
				{
					if(Random.value > 0.5f){
						randomPosX= Random.Range(15f,35f);
					}else{
						randomPosZ= Random.Range(15f,35f);
					}
				}

				this.transform.position = new Vector3(randomPosX*(randX? 1 : -1), 1, randomPosZ*(randZ? 1 : -1));
				disabled = false;
			}
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			// The reader takes the values in the order they were written: the disabled flag first,
			// then the position.
			if (stream.isWriting) {
				stream.SendNext (disabled);
				stream.SendNext (this.transform.position);
			} else {
				disabled = (bool)stream.ReceiveNext ();
				gameObject.SetActive(!disabled);
				this.transform.position = (Vector3)stream.ReceiveNext ();
			}
		}
	}
}
