/*
 * Holds the UI references for one ranking row's text and background.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankingPanel : MonoBehaviour
{
	public Text placement;
	public Text playerName;
	public Text statisticNumber;
	public Image panelImage;
}
