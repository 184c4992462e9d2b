/*
 * Holds the score, name and trophy UI references for one end-game list row.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndGameScoreListItem : MonoBehaviour
{
	public Text scoreText;
	public Text nameText;
	public Image trophyImage;
}
