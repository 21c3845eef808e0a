/*
 * After a one-second pause, plays a 20-step roulette of weapon icons 0.1 s apart. It then tints
 * the final icon and, two seconds later, starts the game with that weapon index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Prototype
{
	public class WeaponRandomizer : MonoBehaviour
	{

		public Image weaponSprite;
		public Sprite fire, water, punch;
	    private int currentSelection;

		// Use this for initialization
		void Start ()
		{
			StartCoroutine (RollWeapon ());	
		}
		
		// Update is called once per frame
		void Update ()
		{
		
		}

		IEnumerator RollWeapon()
		{
			
			// The 20 increments add 2 modulo 3, so the final index is (start + 2) % 3, still
			// uniform; for example, start 1 ends at 21 and gives 0, water.
			currentSelection = Random.Range (0, 3);
			yield return new WaitForSeconds (1);
			transform.parent.GetComponent<AudioSource>().Play();
			//Demonstrative weapon roll
			for(int i = 0; i < 20; i++)
			{
				currentSelection++;

				switch(currentSelection % 3)
				{
				    
				    case 0:
				        weaponSprite.sprite = water;
				        break;
				    
				    case 1:
				        weaponSprite.sprite = punch;
				        break;

				    case 2:
				        weaponSprite.sprite = fire;
				        break;
				    
				}
				yield return new WaitForSeconds (.1f);
			}
            // Set the color according to the weapon selected
            switch(currentSelection % 3)
			{
				
				case 0:
					weaponSprite.color = new Color32(174, 202, 255, 255);
					break;

				case 1:
					weaponSprite.color = new Color32(115, 255, 80, 255);
					break;
				
				case 2:
					weaponSprite.color = new Color32(255, 100, 0, 255);
					break;
				
			}

			yield return new WaitForSeconds (2);

			// The index passed on matches the icon: 0 water, 1 punch, 2 fire.
			GameManager.Instance.StartGame(currentSelection % 3);


			yield break;

		}


	}
}
