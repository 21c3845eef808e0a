using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds inspector-assigned UI references for one item entry. It has no logic of its own.
/// </summary>
public class ItemPanel : MonoBehaviour
{
	public Text						priceCoins;
	public Text						priceGems;
	public Text						WearText;
	public Text						nameText;
	public Button					buttonGemBuy;
	public Button					buttonCoinBuy;
	public Button					buttonUse;
	public Button					buttonTry;
	public Image					itemImage;
	
	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
