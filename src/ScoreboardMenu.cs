/*
 * Builds one ScoreboardRow per player, or per team in cooperative mode, and keys each row by index
 * in a dictionary that the update methods look up. Initialize must run before SetScore,
 * UpdateTotal or UpdateForTrophy. UpdateForTrophy compares the current trophy holders with the
 * highest scorers and keeps trophies that carry over. It passes only the changes to a coroutine
 * that hides, then shows, trophy images with sounds. The continue button forwards to a delegate
 * set by the owner.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

public class ScoreboardMenu : FullScreenMenu 
{
	private const bool DISPLAY_TOTAL_SCORE = true;
	public GameObject scoreboardRowPrefab;
	public Action<ScoreboardMenu> ContinueButtonPressedDelegate;
	private Dictionary<int, ScoreboardRow> scoreboardRows;
	public GameObject totalContainer;
	public MenuItemTextPair totalText;
	
	//Keeps track of the state of who the highest scoring player is
	private float mostTotal = 0.0f;
	private int mostPlayer = -1;

	protected override void Start()
	{
		base.Start();
	}

	public void Initialize()
	{
		scoreboardRows = new Dictionary<int, ScoreboardRow>();
		
		// Team names are built back to front: a team of A, B, C gives "& A", then "B & A", then
		// "C, B & A".
		if(MultiplayerController.instance.isCooperativeMode)
		{
			for(int i = 0; i < MultiplayerController.instance.teams.Count; i++)
			{
				string displayString = string.Empty;
				for(int j = 0; j < MultiplayerController.instance.teams[i].Count; j++)
				{
					if(j == 0)
					{
						displayString = "& " + MultiplayerController.instance.registeredPlayers[MultiplayerController.instance.teams[i][j]].playerName;
					}
					else if(j == 1)
					{
						displayString = MultiplayerController.instance.registeredPlayers[MultiplayerController.instance.teams[i][j]].playerName + " " + displayString;
					}
					else
					{
						displayString = MultiplayerController.instance.registeredPlayers[MultiplayerController.instance.teams[i][j]].playerName + ", " + displayString;
					}
				}
				// Rows are keyed by team index here and by player index in the branch below.
				AddRow (i, displayString);
			}
		}
		else
		{
			for(int i = 0; i < MultiplayerController.instance.GetRegisteredPlayerCount(); i++)
			{
				AddRow(i, MultiplayerController.instance.registeredPlayers[i].playerName);
			}
		}
	}

	private void AddRow(int playerID, string playerName)
	{
		var row = Instantiate(scoreboardRowPrefab);
		row.transform.SetParent (transform, false);
		// After SetParent the row is the last child; moving it to childCount-2 puts it just before
		// the previous last child, so children [Header, Footer] become [Header, Row, Footer].
		row.transform.SetSiblingIndex(transform.childCount-2);

		ScoreboardRow scoreboardRow = row.GetComponent<ScoreboardRow>();
		scoreboardRow.Initialize(playerName);
		scoreboardRows.Add(playerID, scoreboardRow);
		scoreboardRow.trophyImage.SetActive(false);
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for a player with no row, unlike
	/// SetScore, which checks first.
	/// </summary>
	public void UpdateTotal(int player, int total)
	{
		scoreboardRows[player].totalText.text.text = ScaryWizardTome.GetScoreFromInt(total);
	}

	public void UpdateForTrophy(Dictionary<int, int> playerScores)
	{
		//Only update the trophy if we're in a multiplayer game or cooperative game
		if((MultiplayerController.instance.isCooperativeMode && MultiplayerController.instance.teams.Count > 1) || (!MultiplayerController.instance.isCooperativeMode && MultiplayerController.instance.GetRegisteredPlayerCount() > 1))
		{
			//Get the current trophy holders
			List<int> removeTrophyFromPlayers = new List<int>();
			// Walks the keys as indexes 0 to Count-1, so row ids must run contiguously from zero.
			// A trophy counts as shown if it is active either in the hierarchy or on its own.
			for(int i = 0; i < scoreboardRows.Keys.Count; i++)
			{
				if(scoreboardRows[i].trophyImage.activeInHierarchy || scoreboardRows[i].trophyImage.activeSelf)
				{
					removeTrophyFromPlayers.Add(i);
				}
			}

			//Get the new trophy holders
			int highest = -1;
			// highest starts at -1, so any score of zero or more wins the first comparison, and
			// tied scores all join the list. Scores {0:5, 1:7, 2:7} give [1, 2].
			List<int> addTrophyToPlayers = new List<int>();
			for(int i = 0; i < playerScores.Keys.Count; i++)
			{
				if(playerScores[i] > highest)
				{
					addTrophyToPlayers.Clear();
					addTrophyToPlayers.Add(i);
					highest = playerScores[i];
				}
				else if(playerScores[i] == highest)
				{
					addTrophyToPlayers.Add(i);
				}
			}

			//Scrub the list of current trophy holders against the new holders
			for(int i = addTrophyToPlayers.Count -1; i >= 0; i--)
			{
				if(removeTrophyFromPlayers.Contains(addTrophyToPlayers[i]))
				{
					removeTrophyFromPlayers.Remove(addTrophyToPlayers[i]);
					addTrophyToPlayers.RemoveAt(i);
				}
			}

			StartCoroutine(DoTrophyAnimation(removeTrophyFromPlayers, addTrophyToPlayers));
		}
	}

	/// <summary>
	/// The pop sound and the second half-second pause happen only when a trophy is removed; the
	/// star sound plays only when one is added.
	/// </summary>
	private IEnumerator DoTrophyAnimation(List<int> removeFromPlayers, List<int> addToPlayers)
	{
		yield return new WaitForSeconds(0.5f);

		if(removeFromPlayers.Count > 0)
		{
			AudioController.instance.PlaySound(SoundEnum.MenuPop, Vector2.zero, AudioGroupEnum.UI, 0.3f, false);
			for(int i = 0; i < removeFromPlayers.Count; i++)
			{
				scoreboardRows[removeFromPlayers[i]].trophyImage.gameObject.SetActive(false);
			}
			
			yield return new WaitForSeconds(0.5f);
		}

		if(addToPlayers.Count > 0)
		{
			AudioController.instance.PlaySound(SoundEnum.Star2, Vector2.zero, AudioGroupEnum.UI, 1.0f, false);
			for(int i = 0; i < addToPlayers.Count; i++)
			{
				scoreboardRows[addToPlayers[i]].trophyImage.gameObject.SetActive(true);
			}
		}
	}

	public void SetScore(int player, int round, int score)
	{
		if(scoreboardRows.ContainsKey(player))
		{
			ScoreboardRow row = scoreboardRows[player];
			// A round past the row's score cards is ignored silently, while an unknown player is
			// only logged.
			if(row.scoreCards.Count > round)
			{
				row.scoreCards[round].text.text = ScaryWizardTome.GetScoreFromInt(score);
			}
		}
		else
		{
			Debug.Log("Scoreboard for player: " + player + " not set up!");
		}
	}

	public void ContinueButtonPressed()
	{
		if(ContinueButtonPressedDelegate != null)
		{
			ContinueButtonPressedDelegate(this);
		}
	}
}
