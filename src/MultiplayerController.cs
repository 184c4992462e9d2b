/*
 * Keeps the roster of local players for a match, each tied to a controller and keyed by a small
 * integer, along with optional teams and the last winner. Players enter through AddPlayer and
 * leave through RemovePlayer or ScrubAgainstControllers, which keep the keys packed from zero so
 * that AddPlayer can use the count as the next key. Teams are lists of those keys, rebuilt by
 * CheckAndCreateDefaultTeam. Saving stores only the single-player name, the remembered Steam name
 * and a loading tip index. Loading starts a coroutine that may replace the name once Steam is
 * ready.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

public class MultiplayerController : Singleton<MultiplayerController>, ISavableUser
{
	public class MultiplayerPlayerInfo
	{
		public MultiplayerPlayerInfo(int playerID, string playerName, ControllerID playerControllerID)
		{
			this.playerID = playerID;
			this.playerName = playerName;
			this.playerControllerID = playerControllerID;
		}
		public int playerID {get; private set;}
		public string playerName {get; private set;}
		public ControllerID playerControllerID {get; private set;}
	}

	public int loadingTipIndex = 0;

	/// <summary>
	/// Keys are expected to run 0 to Count-1 with no gaps, since adding and removing players depend
	/// on that.
	/// </summary>
	public Dictionary<int, MultiplayerPlayerInfo> registeredPlayers {get; private set;}
	public Dictionary<int, List<int>> teams;
	public int lastWinningTeam = -1;
	public MultiplayerPlayerInfo lastWinner {get; private set;}
	public bool isCooperativeMode {get; private set;}
	public string singlePlayerName = "PLAYER";
	private string savedSteamUserName = string.Empty;

	public void SetLastWinner(string lastWinnerName)
	{
		// The first player with a matching name wins; if no name matches, lastWinner keeps its
		// previous value.
		foreach(MultiplayerPlayerInfo info in registeredPlayers.Values)
		{
			if(info.playerName == lastWinnerName)
			{
				this.lastWinner = info;
				break;
			}
		}
	}
	
	public void SetCooperativeMode(bool isCoop)
	{
		isCooperativeMode = isCoop;
	}

	private void Awake()
	{
		registeredPlayers = new Dictionary<int, MultiplayerPlayerInfo>();
		teams = new Dictionary<int, List<int>>();
		isCooperativeMode = false;
	}

	public bool IsControllerUsed(ControllerID controllerID)
	{
		foreach(KeyValuePair<int, MultiplayerPlayerInfo> kvp in registeredPlayers)
		{
			if(kvp.Value.playerControllerID == controllerID)
			{
				return true;
			}
		}
		return false;
	}

	public bool DoesPlayerNameExist(string name)
	{
		foreach(MultiplayerPlayerInfo playerInfo in registeredPlayers.Values)
		{
			if(playerInfo.playerName == name)
			{
				return true;
			}
		}
		return false;
	}

	public void ScrubAgainstControllers(List<ControllerID> controllers)
	{
		List<int> playersToRemove = new List<int>();
		foreach(KeyValuePair<int, MultiplayerPlayerInfo> kvp in registeredPlayers)
		{
			if(!controllers.Contains(kvp.Value.playerControllerID))
			{
				playersToRemove.Add(kvp.Key);
			}
		}
		
		// Removal waits until after the scan because a Dictionary cannot be changed while it is
		// being enumerated.
		foreach(int id in playersToRemove)
		{
			registeredPlayers.Remove(id);
		}

		//Re-key the player list
		int newID = 0;
		// Each remaining player gets a new info whose playerID equals its new key, so keys 0,1,2
		// with player 1 removed become 0 and 1.
		Dictionary<int, MultiplayerPlayerInfo> newPlayerList = new Dictionary<int, MultiplayerPlayerInfo>();
		foreach(KeyValuePair<int, MultiplayerPlayerInfo> kvp in registeredPlayers)
		{
			newPlayerList.Add(newID, new MultiplayerPlayerInfo(newID, kvp.Value.playerName, kvp.Value.playerControllerID));
			newID ++;
		}
		registeredPlayers = newPlayerList;
	}

	public void AddPlayer(string name, ControllerID controllerID)
	{
		// The current count becomes the key, which only works while keys are contiguous; a
		// clashing key makes Dictionary.Add throw.
		registeredPlayers.Add(registeredPlayers.Count, new MultiplayerPlayerInfo(registeredPlayers.Count, name, controllerID));
		Debug.Log("Player added: " + name + " (" + controllerID + ")");
		MenuSystem.instance.RefreshMultiplayerMenu();
	}

	public void RemovePlayer(ControllerID controllerID)
	{
		bool playerRemoved = false;
		// The scan stops at the first missing key. Once the matching player is removed, each later
		// entry moves down one key, so removing key 1 from 0,1,2 leaves keys 0 and 1.
		for(int i = 0; i < 16; i++) // Hard code in max possible players
		{
			if(registeredPlayers.ContainsKey(i))
			{
				if(playerRemoved)
				{
					registeredPlayers[i-1] = registeredPlayers[i];
					registeredPlayers.Remove(i);
				}
				else if(registeredPlayers[i].playerControllerID == controllerID)
				{
					registeredPlayers.Remove(i);
					playerRemoved = true;
				}
			}
			else
			{
				break;
			}
		}
	}

	public void RegisterTeam(List<int> team)
	{
		teams.Add(teams.Count, team);
	}

	public void CheckAndCreateDefaultTeam()
	{
		// Teams are rebuilt from scratch; outside cooperative mode no team is created and the list
		// stays empty.
		teams.Clear();
		if(isCooperativeMode)
		{
			List<int> defaultTeam = new List<int>();
			foreach(int key in registeredPlayers.Keys)
			{
				defaultTeam.Add(key);
			}
			RegisterTeam(defaultTeam);
		}
	}

	public void ClearTeams()
	{
		teams.Clear();
	}

	public int GetRegisteredPlayerCount()
	{
		// With two or more cooperative teams the count is summed from team sizes, so teams of two
		// and one give 3.
		if(isCooperativeMode && teams.Values.Count > 1)
		{
			int returnValue = 0;
			foreach(KeyValuePair<int, List<int>> kvp in teams)
			{
				returnValue += kvp.Value.Count;
			}
			return returnValue;
		}
		else
		{
			return registeredPlayers.Count;
		}
	}

	public MultiplayerPlayerInfo GetPlayerInfoByControllerID(ControllerID controllerID)
	{
		foreach(KeyValuePair<int, MultiplayerPlayerInfo> kvp in registeredPlayers)
		{
			if(kvp.Value.playerControllerID == controllerID)
			{
				return kvp.Value;
			}
		}
		return null;
	}

	public void ClearData()
	{
		registeredPlayers.Clear();
		teams.Clear();
		MenuSystem.instance.RefreshMultiplayerMenu();
	}

	public SaveDict GetSaveDictUser()
	{
		SaveDict mpInfo = new SaveDict();
		mpInfo.Add("singlePlayerName", singlePlayerName);
		mpInfo.Add ("savedSteamUserName", savedSteamUserName);
		mpInfo.Add ("loadingTipIndex", loadingTipIndex);

		return mpInfo;
	}

	public void LoadSaveDictUser(SaveDict mpInfo)
	{
		singlePlayerName = mpInfo.GetValueOrDefault<string>("singlePlayerName", singlePlayerName);
		savedSteamUserName = mpInfo.GetValueOrDefault<string>("savedSteamUserName", savedSteamUserName);
		loadingTipIndex = mpInfo.GetValueOrDefault<int>("loadingTipIndex", loadingTipIndex);

		StartCoroutine(WaitForSteamInitialization());
	}

	private IEnumerator WaitForSteamInitialization()
	{
		// Polls once per frame for up to 120 frames; if Steam never reports ready, the loaded
		// names stay unchanged.
		for(int i = 0, iLen = 120; i < iLen; i++)
		{
			if(SteamModel.instance.initializedWithSteamInfo)
			{
				string steamName = SteamModel.instance.playerSteamName;
				// Only a different Steam account overwrites singlePlayerName, so a name the player
				// edited under the same account survives.
				if(savedSteamUserName != steamName)
				{
					singlePlayerName = steamName;
					savedSteamUserName = steamName;
				}
				yield break;
			}
			yield return null;
		}
	}
}
