/*
 * Resets one scoreboard line for a player: sets the name, blanks every score card and shows a
 * starting total of 0.0.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScoreboardRow : MonoBehaviour
{
	public MenuItemTextPair playerName;
	public List<MenuItemTextPair> scoreCards;
	public GameObject trophyImage;
	public GameObject totalContainer;
	public MenuItemTextPair totalText;

	public void Initialize(string playerName)
	{
		this.playerName.text.text = playerName;
		foreach(MenuItemTextPair pair in this.scoreCards)
		{
			pair.text.text = string.Empty;
		}
		totalText.text.text = "0.0";
	}
}
