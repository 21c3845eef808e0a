/*
 * Fills a level-up panel with the coin and gem rewards and a localized two-part message about the
 * level gained.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpPanel : MonoBehaviour
{
	public Text coinsText;
	public Text gemsText;
	public Text previousLevel;
	public Text newLevelText;
	
	// Use this for initialization
	void Start()
	{
	
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void SetupPanel(int newLevel, int coins, int gems)
	{
		coinsText.text = coins.ToString();
		gemsText.text = gems.ToString();

		if(Lean.Localization.LeanLocalization.CurrentLanguage == "Portuguese")
		{
			// The previous level is derived as newLevel - 1, so newLevel 5 reads as going from
			// level 4 to level 5.
			previousLevel.text = "Você subiu do nível " + (newLevel - 1).ToString() + " para o ";
			newLevelText.text = "nível "+newLevel.ToString();
		}
		else
		{
			previousLevel.text = "You advanced from level " + (newLevel - 1).ToString() + " to ";
			newLevelText.text = "level "+newLevel.ToString();
		}
	}
}
