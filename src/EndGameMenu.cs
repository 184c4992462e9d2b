/*
 * Shows the end-of-round results screen. Initialize fills a ranked score list and records the
 * round's winner on the multiplayer controller. It then either hides the top-score panel or fills
 * it, starts the star animations, tints the star backgrounds, and starts an unlock sequence for
 * levels, practice modes and hats. The continue button stays disabled until three seconds have
 * passed and doingUnlocks is false; DoUnlockSequence holds that flag for its whole run. Friends'
 * leaderboard scores arrive later through SetFriendsScores and are cached next to the local
 * values, so ToggleFriendsTabs can swap between the two.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class EndGameMenu : FullScreenMenu
{
	public Button ContinueButton;

	/// <summary>
	/// One row of the ordered score list. Initialize treats index 0 as the winner, using team in
	/// cooperative mode and name otherwise.
	/// </summary>
	public struct FinalScorePairing
	{
		public string name;
		public int score;
		public int team;
		
		public FinalScorePairing (string iName, int iScore, int iTeam)
		{
			this.name = iName;
			this.score = iScore;
			this.team = iTeam;
		}
	}
	
	public RectTransform scoreListParent;
	public GameObject listItemPrefab;
	public Text ScoreListLabel;
	
	public Sprite goldTrophy;
	public Sprite silverTrophy;
	public Sprite bronzeTrophy;
	public Sprite woodTrophy;
	
	public Image starBG1;
	public Image starBG2;
	public Image starBG3;
	
	public GameObject starFG1;
	public GameObject starFG2;
	public GameObject starFG3;
	
	public Text highScoreText;
	public Text highScoreLabel;
	
	public Color starAlreadyOwnedColor;
	public Color starNotOwnedColor;
	
	/// <summary>
	/// Each star takes this long to grow and spin. It is also the gap between the stars' start
	/// delays, and the per-star wait before unlock banners begin.
	/// </summary>
	float starInTime = 0.35f;
	
	
	public GameObject topScoreContainer;
	public Text topScoreLabelLocal;
	public Text topScoreLabelFriends;
	public Text topScoreNameText;
	public Text topScoreScoreText;
	
	public Color bgGray;
	public Color textGray;
	public Color textBlack;
	public Color bgWhite;
	
	public Image friendsBG;
	public Image localBG;
	
	public Button continueButton;
	public Button toggleButton;
	
	/// <summary>
	/// Picks which tab the top-score panel shows: false means local scores. It only flips in
	/// ToggleFriendsTabs, and only when Steam info is initialized.
	/// </summary>
	bool showFriends;
	
	/// <summary>
	/// Filled in Initialize from the level's first stored high score, or "..." when there are none.
	/// </summary>
	string localName;
	string localScore;
	
	/// <summary>
	/// These stay "..." until SetFriendsScores receives a non-empty list for this level and mode.
	/// </summary>
	string friendName = "...";
	string friendScore = "...";
	
	LevelNames myLevel;
	bool myIsCoop;
	
	public RectTransform unlockedContainerTransform;
	public Image unlockedImage;
	public Text unlockedText;
	
	/// <summary>
	/// True while DoUnlockSequence runs; WaitAndEnableContinueButton polls it each frame.
	/// </summary>
	bool doingUnlocks = false;
	
	/// <summary>
	/// The unlock banner's resting position. Its hidden position is 400 units below it, at (0,
	/// -325).
	/// </summary>
	Vector2 unlockedContaienrIn = new Vector2 (0, 75);
	float unlockedMovementMagnitude = 400;

	protected override void Start()
	{
		base.Start();
		
		// Parks the banner off-screen below, so nothing shows before the first unlock slides in.
		unlockedContainerTransform.anchoredPosition = unlockedContaienrIn + unlockedMovementMagnitude*Vector2.down;
		
		// Keeps the player on this screen for at least three seconds and until any unlock banners
		// have finished.
		ContinueButton.interactable = false;
		StartCoroutine(WaitAndEnableContinueButton());
	}

	IEnumerator WaitAndEnableContinueButton()
	{
		// Uses scaled time, unlike the realtime waits in the unlock animations.
		yield return new WaitForSeconds(3);
		
		// If DoUnlockSequence never starts, the flag stays false and this loop exits at once.
		while (doingUnlocks)
		{
			yield return null;
		}
		
		ContinueButton.interactable = true;
		MenuSystem.instance.HighlightAnyButton(this);
	}
	
	/// <summary>
	/// Falls back to ContinueButton when the first menu button is inactive in the hierarchy.
	/// </summary>
	public override Selectable GetSelectedButton ()
	{
		if (menuButtons[0].gameObject.activeInHierarchy)
		{
			return base.GetSelectedButton();
		}
		else
		{
			return ContinueButton;
		}
	}
	
	/// <summary>
	/// orderedScoreList is expected best-first. previousLevelStars and previousTotalStars are the
	/// counts from before this round, compared with the current ones to work out unlocks.
	/// </summary>
	public void Initialize (LevelNames currentLevel, List<FinalScorePairing> orderedScoreList, int previousLevelStars, int previousTotalStars)
	{
		myLevel = currentLevel;
		myIsCoop = MultiplayerController.instance != null && MultiplayerController.instance.isCooperativeMode;
		
		if (ScoreListLabel != null)
		{
			// Exactly one entry gives the singular label; any other count gives the plural.
			if (orderedScoreList.Count == 1)
			{
				ScoreListLabel.text = "Score";
			}
			else
			{
				ScoreListLabel.text = "Scores";
			}
		}
		
		if (orderedScoreList != null)
		{
			// A winner is only recorded when more than one entry exists: the team in cooperative
			// mode, the name otherwise.
			if (orderedScoreList.Count > 1 && MultiplayerController.instance != null)
			{
				if (MultiplayerController.instance.isCooperativeMode)
				{
					MultiplayerController.instance.lastWinningTeam = orderedScoreList[0].team;
				}
				else
				{
					MultiplayerController.instance.SetLastWinner(orderedScoreList[0].name);
				}
			}
			
			// Each entry creates a row at the end of the list, keeping the given order. A row is
			// destroyed if there is no parent or if it lacks an EndGameScoreListItem.
			for (int i=0; i<orderedScoreList.Count; i++)
			{
				if (listItemPrefab != null)
				{
					GameObject listi = Instantiate(listItemPrefab);
					if (listi != null)
					{
						if (scoreListParent == null)
						{
							Destroy(listi);
						}
						else
						{
							listi.transform.SetParent(scoreListParent, false);
							listi.transform.SetAsLastSibling();
							
							EndGameScoreListItem lister = listi.GetComponent<EndGameScoreListItem>();
							
							if (lister == null)
							{
								Destroy (listi);
							}
							else
							{
								if (lister.nameText != null)
								{
									lister.nameText.text = orderedScoreList[i].name;
								}
								
								if (lister.scoreText != null)
								{
									lister.scoreText.text = ScaryWizardTome.GetScoreFromInt(orderedScoreList[i].score);
								}
								
								if (lister.trophyImage != null)
								{
									// With several entries, rank 0 gets gold, 1 silver, 2 bronze
									// and every later rank wood; four players give gold, silver,
									// bronze, wood. A single entry hides its trophy.
									if (orderedScoreList.Count > 1)
									{
										if (i == 0)
										{
											if (goldTrophy != null)
											{
												lister.trophyImage.sprite = goldTrophy;
											}
										}
										else if (i == 1)
										{
											if (silverTrophy != null)
											{
												lister.trophyImage.sprite = silverTrophy;
											}
										}
										else if (i == 2)
										{
											if (bronzeTrophy != null)
											{
												lister.trophyImage.sprite = bronzeTrophy;
											}
										}
										else if (woodTrophy != null)
										{
											lister.trophyImage.sprite = woodTrophy;
										}
									}
									else
									{
										lister.trophyImage.gameObject.SetActive(false);
									}
								}
							}
						}
					}
				}
			}
		}
		
		int topscore;
		// The first entry's score, or 0 for an empty list. It drives the star count and the "Top
		// score this round" text.
		if (orderedScoreList != null && orderedScoreList.Count > 0)
		{
			topscore = orderedScoreList[0].score;
		}
		else
		{
			topscore = 0;
		}
		
		// Null when LevelModel is missing or the level has no info. Null later skips star tinting
		// and the unlock sequence.
		LevelInfo thisLevel = LevelModel.instance != null && LevelModel.instance.allLevelInfo.ContainsKey(currentLevel)? LevelModel.instance.allLevelInfo[currentLevel] : null;
		
		// Above two entries the panel is hidden, and the continue button's up-navigation is
		// cleared so it can't reach the hidden toggle. Otherwise the panel is shown, moved to last
		// sibling, and up leads to toggleButton.
		if (orderedScoreList.Count > 2)
		{
			if (topScoreContainer != null)
			{
				topScoreContainer.SetActive(false);
				
				if (continueButton != null)
				{
					Navigation currNav = continueButton.navigation;
					currNav.selectOnUp = null;
					continueButton.navigation = currNav;
				}
			}
		}
		else
		{
			if (topScoreContainer != null)
			{
				topScoreContainer.SetActive(true);
				topScoreContainer.transform.SetAsLastSibling();
				
				if (continueButton != null)
				{
					Navigation currNav = continueButton.navigation;
					currNav.selectOnUp = toggleButton;
					continueButton.navigation = currNav;
				}
					
				// Cooperative play reads coopHighScores; only the first entry of the chosen list
				// is shown.
				List<LevelHighScore> listscores = thisLevel == null? new List<LevelHighScore>() : myIsCoop? thisLevel.coopHighScores : thisLevel.highScores;
				
				if (listscores.Count <= 0)
				{
					if (topScoreNameText != null)
					{
						topScoreNameText.text = "...";
					}
					
					if (topScoreScoreText != null)
					{
						topScoreScoreText.text = "...";
					}
					
					localName = "...";
					localScore = "...";
				}
				else
				{
					if (topScoreNameText != null)
					{
						topScoreNameText.text = listscores[0].name;
					}
					
					if (topScoreScoreText != null)
					{
						topScoreScoreText.text = ScaryWizardTome.GetScoreFromInt(listscores[0].score);
					}
					
					localName = listscores[0].name;
					localScore = ScaryWizardTome.GetScoreFromInt(listscores[0].score);
				}
				
				// When Steam exists but has no Steam info, the friends tab is hidden and the local
				// label reads "Top Scores".
				if (SteamModel.instance != null && !SteamModel.instance.initializedWithSteamInfo)
				{
					if (friendsBG != null)
					{
						friendsBG.gameObject.SetActive(false);
					}
					
					if (topScoreLabelLocal != null)
					{
						topScoreLabelLocal.text = "Top Scores";
					}
				}
				
				if (SteamModel.instance != null)
				{
					// Registers SetFriendsScores; the callback itself checks that the level and
					// mode match.
					SteamModel.instance.EstablishLeaderboardCallback(myLevel, myIsCoop, SetFriendsScores);
				}
			}
		}
		
		highScoreText.text = ScaryWizardTome.GetScoreFromInt(topscore);
		highScoreLabel.text = "Top score this round:";
		
		starFG1.gameObject.SetActive(false);
		starFG2.gameObject.SetActive(false);
		starFG3.gameObject.SetActive(false);
		
		// Thresholds are checked highest first, so only one branch runs. With three stars, they
		// start at 0.1, 0.45 and 0.8 seconds.
		if (topscore >= LevelInfo.THREE_STAR_SCORE)
		{
			StartCoroutine(ActivateStar(starFG1, 0.1f, SoundEnum.Star1));
			StartCoroutine(ActivateStar(starFG2, 0.1f + starInTime, SoundEnum.Star2));
			StartCoroutine(ActivateStar(starFG3, 0.1f + starInTime + starInTime, SoundEnum.Star3));
		}
		else if (topscore >= LevelInfo.TWO_STAR_SCORE)
		{
			StartCoroutine(ActivateStar(starFG1, 0.1f, SoundEnum.Star1));
			StartCoroutine(ActivateStar(starFG2, 0.1f + starInTime, SoundEnum.Star2));
		}
		else if (topscore >= LevelInfo.ONE_STAR_SCORE)
		{
			StartCoroutine(ActivateStar(starFG1, 0.1f, SoundEnum.Star1));
		}
		
		int totalStars = 0;
		int starsForLevel = 0;
		
		// The first (earnedStars - newStars) backgrounds get the owned color, the rest the
		// not-owned color. Example: earnedStars 3 and newStars 1 give two owned and one not owned.
		if (thisLevel != null && starBG1 != null && starBG2 != null && starBG3 != null)
		{
			if (thisLevel.earnedStars == 3)
			{
				if (thisLevel.newStars == 3)
				{
					starBG1.color = starNotOwnedColor;
					starBG2.color = starNotOwnedColor;
					starBG3.color = starNotOwnedColor;
				}
				else if (thisLevel.newStars == 2)
				{
					starBG1.color = starAlreadyOwnedColor;
					starBG2.color = starNotOwnedColor;
					starBG3.color = starNotOwnedColor;
				}
				else if (thisLevel.newStars == 1)
				{
					starBG1.color = starAlreadyOwnedColor;
					starBG2.color = starAlreadyOwnedColor;
					starBG3.color = starNotOwnedColor;
				}
				else
				{
					starBG1.color = starAlreadyOwnedColor;
					starBG2.color = starAlreadyOwnedColor;
					starBG3.color = starAlreadyOwnedColor;
				}
			}
			else if (thisLevel.earnedStars == 2)
			{
				starBG3.color = starNotOwnedColor;
				
				if (thisLevel.newStars == 2)
				{
					starBG1.color = starNotOwnedColor;
					starBG2.color = starNotOwnedColor;
				}
				else if (thisLevel.newStars == 1)
				{
					starBG1.color = starAlreadyOwnedColor;
					starBG2.color = starNotOwnedColor;
				}
				else
				{					
					starBG1.color = starAlreadyOwnedColor;
					starBG2.color = starAlreadyOwnedColor;
				}
			}
			else if (thisLevel.earnedStars == 1)
			{	
				starBG3.color = starNotOwnedColor;
				starBG2.color = starNotOwnedColor;
			
				if (thisLevel.newStars == 1)
				{
					starBG1.color = starNotOwnedColor;
				}
				else
				{
					starBG1.color = starAlreadyOwnedColor;
				}
			}
			else
			{
				starBG3.color = starNotOwnedColor;
				starBG2.color = starNotOwnedColor;
				starBG1.color = starNotOwnedColor;
			}
			
			// Both counts are set only when the level info and all three backgrounds exist.
			// Otherwise both stay 0, so the practice unlock below can't fire.
			totalStars = LevelModel.instance == null? 0 : LevelModel.instance.GetTotalEarnedStars();
			starsForLevel = thisLevel.earnedStars;
		}
		
		List<LevelNames> unlockedLevels = LevelModel.instance == null? new List<LevelNames>() : LevelModel.instance.GetUnlockedLevels(currentLevel, previousLevelStars, starsForLevel);
		List<LevelNames> unlockedPracticeLevels = new List<LevelNames>();
		
		// A practice mode unlocks only on the round that takes this level from zero stars to at
		// least one.
		if (previousLevelStars == 0 && starsForLevel >= 1)
		{
			unlockedPracticeLevels.Add(currentLevel);
		}
		
		List<HatID> unlockedHats = HatModel.instance == null? new List<HatID>() : HatModel.instance.GetNewHats(unlockedLevels, currentLevel, previousLevelStars, starsForLevel);
		
		// The alien mask is added when the total star count rose this round and LevelModel reports
		// it unlocked.
		if (totalStars > previousTotalStars && LevelModel.instance != null && LevelModel.instance.IsAlienMaskUnlocked())
		{
			unlockedHats.Add(HatID.alienMask);
		}
		
		Debug.Log (" Old stars total " + previousTotalStars + " New stars total " + totalStars);
		Debug.Log (" Old stars level " + previousLevelStars + " New stars level " + starsForLevel);
		
		foreach (LevelNames level in unlockedLevels)
		{
			Debug.Log ("Unlocked level: " + level);
		}
		
		foreach (HatID hat in unlockedHats)
		{
			Debug.Log ("Unlocked hat: " + hat);
		}
		
		// Without level info no sequence runs, so doingUnlocks never becomes true.
		if (thisLevel != null)
		{
			StartCoroutine(DoUnlockSequence(thisLevel.earnedStars, unlockedLevels, unlockedPracticeLevels,unlockedHats));
		}
	}
	
	/// <summary>
	/// Shows one banner per unlocked level, then per practice level, then per hat, each waiting for
	/// the last to finish. It then hides the banner container, clears doingUnlocks and saves.
	/// </summary>
	IEnumerator DoUnlockSequence (int stars, List<LevelNames> unlockedLevels, List<LevelNames> unlockedPracticeLevels, List<HatID> unlockedHats)
	{
		doingUnlocks = true;
		
		if (stars > 0)
		{
			// Waits out the star animations first: two stars give 0.7 seconds.
			yield return new WaitForSecondsRealtime(stars * starInTime);
		}
		
		foreach (LevelNames level in unlockedLevels)
		{
			LevelInfo info = null;
			// A level with no info is skipped without a banner.
			LevelModel.instance.allLevelInfo.TryGetValue(level, out info);
			if (info != null)
			{
				unlockedText.text = "Unlocked " + info.writtenLevelName;
				// The sprite is loaded from Resources by the level enum's name.
				unlockedImage.sprite = Resources.Load<Sprite>("Images/LevelSelectSprites/" + level.ToString());
				yield return StartCoroutine(DoSingleUnlockAnimation());
			}
		}
		
		foreach (LevelNames level in unlockedPracticeLevels)
		{
			LevelInfo info = null;
			LevelModel.instance.allLevelInfo.TryGetValue(level, out info);
			if (info != null)
			{
				unlockedText.text = "Unlocked " + info.writtenLevelName + " practice mode";
				unlockedImage.sprite = Resources.Load<Sprite>("Images/LevelSelectSprites/" + level.ToString());
				yield return StartCoroutine(DoSingleUnlockAnimation());
			}
		}
		
		foreach (HatID hat in unlockedHats)
		{
			unlockedText.text = "Unlocked " + Hat.GetHatName(hat);
			// Falls back to the NullHat sprite when no sprite matches the hat's enum name.
			Sprite hatiamge = Resources.Load<Sprite>("Images/Hats/" + hat.ToString());
			
			if (hatiamge != null)
			{
				unlockedImage.sprite = hatiamge;
			}
			else
			{
				unlockedImage.sprite = Resources.Load<Sprite>("Images/Hats/NullHat");
			}
			
			yield return StartCoroutine(DoSingleUnlockAnimation());
		}
		
		unlockedContainerTransform.gameObject.SetActive(false);
		
		doingUnlocks = false;

		SaveModel.instance.Save(false);
	}
	
	/// <summary>
	/// Slides the banner up over 0.5 unscaled seconds with a quadratic ease-out. It holds for 1.1
	/// realtime seconds, then slides back down over 0.5 seconds with an ease-in, about 2.1 seconds
	/// in all.
	/// </summary>
	IEnumerator DoSingleUnlockAnimation ()
	{
		float inTime = 0.5f;
		unlockedContainerTransform.anchoredPosition = unlockedContaienrIn + unlockedMovementMagnitude*Vector2.down;
		AudioController.instance.PlaySound(SoundEnum.Unlock, transform.position, AudioGroupEnum.UI, 0.75f, false);
		float timer = 0;
		while (timer < inTime)
		{
			timer += Time.unscaledDeltaTime;
			yield return null;
			// percent runs from 1 down to 0, so the offset shrinks from 400 to nothing.
			float percent = 1 - timer/inTime;
			unlockedContainerTransform.anchoredPosition = unlockedContaienrIn +  Easing.Quadratic.Out(percent)*unlockedMovementMagnitude*(Vector2.down);
		}
		// The timer can pass inTime on the last frame, so the position is snapped exactly to rest.
		unlockedContainerTransform.anchoredPosition = unlockedContaienrIn;
		yield return new WaitForSecondsRealtime(1.1f);
		timer = 0;
		while (timer < inTime)
		{
			timer += Time.unscaledDeltaTime;
			yield return null;
			float percent = timer/inTime;
			// Multiplying by -magnitude and up equals magnitude and down, so the banner moves back
			// to its hidden spot.
			unlockedContainerTransform.anchoredPosition = unlockedContaienrIn + Easing.Quadratic.In(percent)*-unlockedMovementMagnitude*(Vector2.up);
		}
		unlockedContainerTransform.anchoredPosition = unlockedContaienrIn + unlockedMovementMagnitude*Vector2.down;
		yield return null;
	}
	
	/// <summary>
	/// After a scaled delay, grows the star from zero to full size while spinning it one full turn
	/// about Z, stepped by MenuSystem's uiDeltaTime.
	/// </summary>
	IEnumerator ActivateStar (GameObject star, float waitTime, SoundEnum starSound)
	{
		yield return new WaitForSeconds(waitTime);
		float timer = 0;
		star.SetActive(true);
		star.transform.localScale = Vector3.zero;
		while (timer <= starInTime)
		{
			timer += MenuSystem.instance.uiDeltaTime;
			float percent = timer/starInTime;
			// Vector3.Lerp clamps percent, so the last frame's overshoot can't enlarge the star.
			// The rotation is reset afterward.
			star.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, percent);
			star.transform.localRotation = Quaternion.AngleAxis(percent*360, Vector3.forward);
			yield return null;
		}
		// The sound plays when the star finishes growing, not when it appears.
		AudioController.instance.PlaySound(starSound, transform.position, AudioGroupEnum.UI, 0.75f, false);
		star.transform.localScale = Vector3.one;
		star.transform.localRotation = Quaternion.identity;
	}
	
	public void ContinueButtonPressed ()
	{
		MenuSystem.instance.SwitchToMenu(FullScreenMenus.exitGame);
	}
		
	/// <summary>
	/// Ignores callbacks for a different level or mode. An empty list keeps the cached friend
	/// values, and the text only changes if the friends tab is showing.
	/// </summary>
	public void SetFriendsScores (LevelNames whichLevel, bool cooperative, List<LevelHighScore> scores)
	{
		if (whichLevel != myLevel || cooperative != myIsCoop)
		{
			return;
		}
		
		Debug.Log ("received callback for  " + whichLevel.ToString() + " is coop: " + cooperative + ", with " + scores.Count + " entries.");
		
		if (scores.Count > 0)
		{
			friendName = scores[0].name;
			friendScore = ScaryWizardTome.GetScoreFromInt(scores[0].score);
		}
		
		if (showFriends)
		{
			topScoreNameText.text = friendName;
			topScoreScoreText.text = friendScore;
		}
	}
	
	/// <summary>
	/// Does nothing without Steam info. Otherwise flips the tab, swaps label and background colors,
	/// and shows the cached values for the chosen tab.
	/// </summary>
	public void ToggleFriendsTabs ()
	{
		if (!SteamModel.instance.initializedWithSteamInfo)
		{
			return;
		}
		
		showFriends = !showFriends;
		
		if (showFriends)
		{
			topScoreLabelLocal.color = textGray;
			topScoreLabelFriends.color = textBlack;
			
			topScoreNameText.text = friendName;
			topScoreScoreText.text = friendScore;
			
			friendsBG.color = bgWhite;
			localBG.color = bgGray;
		}
		else
		{
			topScoreLabelLocal.color = textBlack;
			topScoreLabelFriends.color = textGray;
			
			topScoreNameText.text = localName;
			topScoreScoreText.text = localScore;
			
			friendsBG.color = bgGray;
			localBG.color = bgWhite;
		}
	}
}
