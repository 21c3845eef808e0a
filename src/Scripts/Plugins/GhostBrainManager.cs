/*
 * Manages the brains that orbit a player. AddBrain spawns a brain under a container that
 * FixedUpdate spins and lays all brains out evenly on a circle; past a threshold it also pulls the
 * camera back and raises the player's max life. LoseBrains resets the radius, camera and max life
 * to their starting values, sends every held brain on its free flight to a random nearby point,
 * and then stops tracking them.
 */
using UnityEngine;

namespace Prototype
{
	public class GhostBrainManager : MonoBehaviour
	{
		[HeaderAttribute("Referências")]
		public PlayerManager			playerManager;
		public GhostBrain				ghostBrainPrefab;
		public Transform				ghostBrainsContainer;
		public bool						addBrain;
		private float					radiusIncPerBrain;

		[HeaderAttribute("Configuração geral")]
		[TooltipAttribute("Distância do 1º cérebro para o corpo do macaco")]
		public float					distForFirstBrain = 1.0f;
		[TooltipAttribute("Apos este número raio aumenta, vida aumenta, dist. diminui, câmera afasta")]
		public int						numBrainsToStartChanges = 10;
		[TooltipAttribute("NÃO USADO - quntidade máxima de cérebros")]
		public int						maxBrains = 40;

		[HeaderAttribute("Liberação de cérebros")]
		[TooltipAttribute("Tempo máximo que um cérebro liberado leva para saltar do macaco")]
		public float					brainReleaseMaxDelay = 1;
		[TooltipAttribute("Velocidade média da animação dos cérebro liberados (+/- delta)")]
		public float					brainReleaseAnimSpeed = 1;
		[TooltipAttribute("Variação na velocidade média de animação do cérebro liberado")]
		public float					brainReleaseAnimSpeedDelta = 0.5f;
		[TooltipAttribute("Tempo que o cérebro liberado dura no chão")]
		public float					releasedBrainDuration = 3.0f;

		[HeaderAttribute("Mudança no raio da órbita")]
		public float					minRadius = 1.0f;
		public float					maxRadius = 2.2f;

		[HeaderAttribute("Mudança na dist. entre cérebros")]
		[RangeAttribute(0, 9)]
		public int						minDist = 0;
		[RangeAttribute(0, 9)]
		public int						maxDist = 9;
		[RangeAttribute(0, 9)]
		public float					currentDistBetweenBrains;
		[RangeAttribute(0f, 1.5f)]		private float distDecPerBrain = 1.0f;
		public float					rotationSpeed = 1.5f;

		[HeaderAttribute("Mudança na dist. da câmera")]
		public float					maxCameraDist = 3.5f;
		private float					cameraIncPerBrain;
		private Vector3					originalCameraPos;
		public float					currentCameraDist;

		[HeaderAttribute("Mudança na barra de vida")]
		public float					maxLife = 500.0f;				// bar max
		private float					lifeIncPerBrain;				// at each brain earned
		private float					currentMaxLife = 100f;

		[HeaderAttribute("Valores atuais")]
		public int						brainCount;
		public float					currentRadius = 1;
		private int						count;

		protected System.Collections.Generic.List<GhostBrain> brainList = new System.Collections.Generic.List<GhostBrain>();

		public int BrainCount
		{
			// Counts only spawned brains, which stop at maxBrains, while the brainCount field
			// keeps rising.
			get { return brainList.Count; }
		}
		
		private void Awake ()
		{
			currentRadius = minRadius;
			// Each per-brain step spreads its range over maxBrains; with the defaults the camera
			// gains 3.5 / 40 = 0.0875 per brain and the radius gains (2.2 - 1) / 40 = 0.03.
			cameraIncPerBrain = maxCameraDist / maxBrains;
			lifeIncPerBrain = 10;
			radiusIncPerBrain = (maxRadius - minRadius) / maxBrains;
		}

		void Start()
		{
			if(playerManager.cameraPosition != null)
				originalCameraPos = playerManager.cameraPosition.localPosition;
		}

		private void FixedUpdate()
		{
			// rotate the brains container
			if(brainList.Count > 0)
			{
				// The container turns rotationSpeed degrees about Y on each physics step, carrying
				// the brains around the player.
				ghostBrainsContainer.transform.Rotate(new Vector3(0, rotationSpeed, 0));

				// change the camera position
				if(playerManager.playerCamera != null)
					playerManager.cameraPosition.localPosition = originalCameraPos - currentCameraDist * playerManager.cameraPosition.forward;
			}
		}
		
		public void AddBrain()
		{
			brainCount++;

			// brainCount still grows past maxBrains, so camera and life changes continue even when
			// no brain is spawned.
			if(brainCount <= maxBrains)
			{
				GhostBrain brain = Instantiate(ghostBrainPrefab);
				brain.transform.SetParent(ghostBrainsContainer);
				brain.SetPlayerManager(playerManager);
				brainList.Add(brain);
			}

			// change radius
			currentRadius = currentRadius <= maxRadius ? currentRadius+(radiusIncPerBrain) : currentRadius;

			// change camera position
			if(brainCount > numBrainsToStartChanges && currentCameraDist < maxCameraDist)
			{
				// With the defaults this starts at the 11th brain and adds 0.0875 per brain until
				// it is capped at 3.5.
				currentCameraDist += cameraIncPerBrain;
				if(currentCameraDist >= maxCameraDist)
					currentCameraDist = maxCameraDist;

				// change life bar
				currentMaxLife = Mathf.Min(currentMaxLife+lifeIncPerBrain, maxLife);
				// Max life starts at 100 and gains 10 per brain here, capped at maxLife, so the
				// 11th brain makes it 110. Because this sits inside the camera check, life stops
				// growing once the camera distance reaches its cap.
				if(currentMaxLife != playerManager.MaxPlayerLife)
					playerManager.SetMaxLife((int)currentMaxLife);
			}

			for (int s = 0; s < brainList.Count; s++)
			{
				// Brains are spread evenly around this object's position: with 4 brains the angles
				// are 0, 90, 180 and 270 degrees, each currentRadius away on the horizontal plane.
				brainList[s].transform.position = transform.position + (Quaternion.Euler(0, s * (360f / brainList.Count), 0) * Vector3.forward) * currentRadius;
			}
		}

		public void LoseBrains()
		{
			playerManager.SetMaxLife(100);
			currentMaxLife = 100;

			currentCameraDist = 0;
			currentDistBetweenBrains = minDist;
			currentRadius = minRadius;

			playerManager.UpdateLifeBar();

			if(playerManager.playerCamera != null)
				playerManager.cameraPosition.localPosition = originalCameraPos;

			foreach(GhostBrain b in brainList)
			{
				// Each brain lands 2 to 3 units away in a random horizontal direction at height
				// 0.2; with the defaults its speed falls between 0.5 and 1.5 and its delay between
				// 0 and 1 second.
				Vector2 off = Random.insideUnitCircle.normalized * Random.Range(2f, 3f);
				b.transform.position = playerManager.transform.position;										// set object to player's position
				b.ReleaseToPos(new Vector3(playerManager.transform.position.x + off.x, 0.2f, playerManager.transform.position.z + off.y),
				               Random.Range(brainReleaseAnimSpeed - brainReleaseAnimSpeedDelta, brainReleaseAnimSpeed + brainReleaseAnimSpeedDelta), Random.Range(0, brainReleaseMaxDelay), releasedBrainDuration);
			}

			// Released brains are no longer tracked here; each one destroys itself after its
			// flight.
			brainList.Clear();
			brainCount = 0;
		}
	}
}
