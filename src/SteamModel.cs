/*
 * Wraps the Steam client for player identity and per-level friends leaderboards, shared as a
 * singleton. Start fills in the player's ID and a scrubbed name and registers the async call
 * results; until then, or without Steam, the leaderboard methods return at once. Both uploads and
 * fetches first resolve a leaderboard handle: the find result uploads any pending score and then
 * downloads friends' entries. The download result is parsed and pushed to every registered
 * callback. Handles and downloaded entries are cached by leaderboard name, so new listeners get
 * data immediately.
 */
using Steamworks;
using UnityEngine;
using System.Collections.Generic;
using System;

public class SteamModel : Singleton<SteamModel> {

	private bool gotSteamInfo = false;
	/// <summary>
	/// Backed by gotSteamInfo, which Start sets once Steam is available; assigning to this property
	/// has no effect.
	/// </summary>
	public bool initializedWithSteamInfo { get { return gotSteamInfo; } private set {} }
	public CSteamID steamID { get; private set; }
	public string playerSteamName { get; private set; }
	private string playerSteamNameRaw;

	/// <summary>
	/// Keyed by the leaderboard name, which is the level name followed by Cooperative or
	/// SinglePlayer; the values are handles from find results.
	/// </summary>
	private Dictionary<string, SteamLeaderboard_t> leaderboards = new Dictionary<string, SteamLeaderboard_t>();
	private Dictionary<string, SteamLeaderboardEntries_t> leaderboardScores = new Dictionary<string, SteamLeaderboardEntries_t>();
	/// <summary>
	/// Holds one waiting score per leaderboard; a second UploadScore before the find completes
	/// overwrites the first.
	/// </summary>
	private Dictionary<string, int> pendingScores = new Dictionary<string, int>();

	/// <summary>
	/// Each CallResult tracks one request at a time, and Set replaces any earlier request still
	/// pending, so overlapping fetches report only the last one.
	/// </summary>
	private CallResult<LeaderboardFindResult_t> LeaderboardFindResult;
	private CallResult<LeaderboardScoresDownloaded_t> LeaderboardScoresDownloaded;
	private CallResult<LeaderboardScoreUploaded_t> LeaderboardScoreUploaded;

	protected Callback<GameOverlayActivated_t> gameOverlayActivated;

	/// <summary>
	/// Listeners invoked after every parse; an entry is removed only once it is found null.
	/// </summary>
	private List<System.Action<LevelNames, bool, List<LevelHighScore>>> leaderboardUpdateCallbacks 
    = new List<System.Action<LevelNames, bool, List<LevelHighScore>>>();


	private void Awake() {
		// Defaults that remain when Steam is unavailable, since Start leaves both names untouched
		// in that case.
		playerSteamName = "PLAYER";
		playerSteamNameRaw = "PLAYER";
	}

	// Use this for initialization
	void Start () {
		if (SteamManager.Initialized) {
			steamID = SteamUser.GetSteamID();
			playerSteamNameRaw = SteamFriends.GetPersonaName();

			// Fills playerSteamName from the raw persona name.
			ScrubName(playerSteamNameRaw);

			gameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);

			LeaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
			LeaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
			
			LeaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
			gotSteamInfo = true;
		}
	}

	/// <summary>
	/// Asks Steam directly instead of reading the cached steamID, and returns an empty string when
	/// Steam is not initialized.
	/// </summary>
	public string GetSteamPlayerIDString() {
		if (SteamManager.Initialized) {
			return SteamUser.GetSteamID().ToString();
		} else {
			return string.Empty;
		}

	}

	/// <summary>
	/// Removes spaces, uppercases the name and cuts it to 12 characters; for example, "ab cd"
	/// becomes "ABCD".
	/// </summary>
	private void ScrubName(string raw) {
		playerSteamName = raw;
		playerSteamName = playerSteamName.Replace(" ", string.Empty);
		playerSteamName = playerSteamName.ToUpper();
		
		if (playerSteamName.Length > 12) {
			playerSteamName = playerSteamName.Substring(0,12);
		}
	}

	/// <summary>
	/// Opening the overlay pauses the game; closing it only logs and does not unpause.
	/// </summary>
	private void OnGameOverlayActivated(GameOverlayActivated_t pCallback) {
		if (pCallback.m_bActive != 0) {
			Debug.Log("Steam Overlay has been activated");
			Singleton<GameController>.instance.PauseGame();
		} else {
			Debug.Log("Steam Overlay has been closed");
		}
	}

	public void FetchLeaderboard(LevelNames whichLevel, bool cooperative) {
		if (!initializedWithSteamInfo) {return;}

		// For example, a co-op level whose enum name is Level1 maps to Level1Cooperative;
		// ParseLeaderboardScores reverses this by stripping the suffix.
		string leaderboardName = whichLevel.ToString() + (cooperative ? "Cooperative" : "SinglePlayer");

		// Creates the leaderboard if it is missing, sorted descending so that higher scores rank
		// first.
		var handle = SteamUserStats.FindOrCreateLeaderboard(leaderboardName, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
		LeaderboardFindResult.Set(handle);

		Debug.Log("Started fetch for leaderboard: "+leaderboardName);
	}

	void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure) {
        Debug.Log("["+LeaderboardFindResult_t.k_iCallback+" - LeaderboardFindResult] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_bLeaderboardFound);

		// Failed lookups are ignored, so a pending score for that name stays queued until a later
		// find succeeds.
		if (pCallback.m_bLeaderboardFound != 0) {
			string raw_name = SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);
			leaderboards[raw_name] = pCallback.m_hSteamLeaderboard;
			if (pendingScores.ContainsKey(raw_name)) {
				// KeepBest has Steam keep the higher of this score and the stored one; the pending
				// entry is removed once the upload is requested.
				LeaderboardScoreUploaded.Set(SteamUserStats.UploadLeaderboardScore(pCallback.m_hSteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, pendingScores[raw_name], null, 0));
				pendingScores.Remove(raw_name);
			}
			// Requests friends' entries ranked 1 to 5, which matches the five reads in
			// ParseLeaderboardScores.
			var handle = SteamUserStats.DownloadLeaderboardEntries(leaderboards[raw_name], ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 1, 5);
			LeaderboardScoresDownloaded.Set(handle);
			Debug.Log("DownloadLeaderboardEntries(" + leaderboards[raw_name] + ", ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 5) - " + handle);
		}
	}

	/// <summary>
	/// On an IO failure nothing is cached and no callback fires.
	/// </summary>
	void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure) {
		if (!bIOFailure) {
			Debug.Log("["+LeaderboardScoresDownloaded_t.k_iCallback+" - LeaderboardScoresDownloaded] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_hSteamLeaderboardEntries + " -- " + pCallback.m_cEntryCount);

			string raw_name = SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);
			leaderboardScores[raw_name] = pCallback.m_hSteamLeaderboardEntries;
			ParseLeaderboardScores(pCallback.m_hSteamLeaderboardEntries, pCallback.m_hSteamLeaderboard);
		}

	}

    public void UploadScore(LevelNames whichLevel, bool cooperative, int score) {
    	if (!initializedWithSteamInfo) { return; }

    	string leaderboardName = whichLevel.ToString() + (cooperative ? "Cooperative" : "SinglePlayer");

    	int sentScore = score;

        // Known handles upload straight away; otherwise the score waits in pendingScores and the
        // fetch's find result uploads it.
        if(leaderboards.ContainsKey(leaderboardName)) {
            var handle = SteamUserStats.UploadLeaderboardScore(leaderboards[leaderboardName], ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, sentScore, null, 0);
            LeaderboardScoreUploaded.Set(handle);
            print("UploadLeaderboardScore(" + leaderboards[leaderboardName] + ", ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, " + sentScore + ", null, 0) - " + handle);
        } else {
            pendingScores[leaderboardName] = sentScore;
            FetchLeaderboard(whichLevel, cooperative);
        }
    }

    void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure) {
        Debug.Log("["+LeaderboardScoreUploaded_t.k_iCallback+" - LeaderboardScoreUploaded] - " + pCallback.m_bSuccess + " -- " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged + " -- " + pCallback.m_nGlobalRankNew + " -- " + pCallback.m_nGlobalRankPrevious);
    }


	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// Each registration is kept and called, so a method added twice runs twice per parse. Cached
	/// data is replayed at once, and then a fresh fetch updates every listener again.
	/// </summary>
	public void EstablishLeaderboardCallback(LevelNames whichLevel, bool cooperative, System.Action<LevelNames, bool, List<LevelHighScore>> callbackMethod) {
		if (!initializedWithSteamInfo) { return; }

		leaderboardUpdateCallbacks.Add(callbackMethod);

		string raw_name = whichLevel.ToString() + (cooperative ? "Cooperative" : "SinglePlayer");
		if (leaderboards.ContainsKey(raw_name) && leaderboardScores.ContainsKey(raw_name)) {
			ParseLeaderboardScores(leaderboardScores[raw_name], leaderboards[raw_name]);

		}
		FetchLeaderboard(whichLevel, cooperative);
	}




    void ParseLeaderboardScores(SteamLeaderboardEntries_t leaderboardEntries, SteamLeaderboard_t leaderboard) {
        string leaderboard_raw_name = SteamUserStats.GetLeaderboardName(leaderboard);

        string level_name = leaderboard_raw_name;
        bool cooperative = false;
        

        if(level_name.Contains("Cooperative")) {
        	cooperative = true;
        	level_name = level_name.Replace("Cooperative", string.Empty);
        } else if (level_name.Contains("SinglePlayer")) {
	        	level_name = level_name.Replace("SinglePlayer", string.Empty);
        } else {
        	Debug.Log("could not parse coop vs sp from scores");
        }


        // Enum.Parse throws if the remaining text is not a LevelNames member name, for example
        // when neither suffix was found.
        LevelNames whichLevel = (LevelNames) Enum.Parse(typeof(LevelNames), level_name);
        List<LevelHighScore> levelHighScores = new List<LevelHighScore>();

        // Reads at most five entries; indexes that fail are skipped, so the list can be shorter.
        for(int index = 0; index < 5; index++) {
            LeaderboardEntry_t entry;
            bool success = SteamUserStats.GetDownloadedLeaderboardEntry(leaderboardEntries, index, out entry, null, 0);
            if (success) {
                string name = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
                name = name.Replace(" ", string.Empty);
                name = name.ToUpper();
                if (cooperative) {
                	name += "'S TEAM";
                }
                int score = entry.m_nScore;

                // The last argument marks the entry that belongs to the current Steam user.
                levelHighScores.Add(new LevelHighScore(name, score, entry.m_steamIDUser == SteamUser.GetSteamID()));
            }
        }

        print("Sendign out friend's scores for level "+level_name+" is coop: "+cooperative+", with "+levelHighScores.Count+" entries.");

        //Iterate down so we don't get errors when tying to remove them if they've been deleted!
        for(int i = leaderboardUpdateCallbacks.Count-1; i >= 0; i--) {
        	if (leaderboardUpdateCallbacks[i] == null) {
        		leaderboardUpdateCallbacks.RemoveAt(i);
        	} else {
        		leaderboardUpdateCallbacks[i](whichLevel, cooperative, levelHighScores);
        	}
        }
    }




}
