/*
 * Tracks one level's unlock rule, star count and four high-score tables: normal, mutator, co-op
 * and co-op mutator. LoadData installs saved stars and tables and can raise the star count from
 * the loaded normal and co-op scores. Each Add score method keeps its table sorted highest first
 * and capped at ten entries. AddHighestScoreForStar raises stars from a new score and records the
 * gain in newStars, and LevelLocked compares the previous level's stars with starsToUnlock.
 */
using System.Collections.Generic;
using UnityEngine;

public struct LevelHighScore
{
    /// <summary>
    /// The two-argument form always sets isOnlineAndIsPlayer to false.
    /// </summary>
    public LevelHighScore(string name, int score)
    {
        this.name = name;
        this.score = score;
		this.isOnlineAndIsPlayer = false;
    }

	public LevelHighScore(string name, int score, bool isOnlineAndIsPlayer)
	{
		this.name = name;
		this.score = score;
		this.isOnlineAndIsPlayer = isOnlineAndIsPlayer;
	}

    public string name;
    public int score;
	public bool isOnlineAndIsPlayer;
}

public class LevelInfo
{
	/// <summary>
	/// Maximum entries kept in each high-score table; extras are dropped from the low end.
	/// </summary>
	private const int SCORE_LIST_LENGTH = 10;
	private const bool CHECK_LOADED_SCORES_FOR_STARS = true;

	/// <summary>
	/// Score thresholds for three, two and one stars; a score counts when it is greater than or
	/// equal to the threshold.
	/// </summary>
	public const int THREE_STAR_SCORE = 900;
	public const int TWO_STAR_SCORE = 700;
	public const int ONE_STAR_SCORE = 500;

	public LevelInfo(LevelNames levelName, string writtenLevelName, int starsToUnlock, LevelNames previousLevelName)
	{
		this.levelName = levelName;
		this.writtenLevelName = writtenLevelName;
		this.starsToUnlock = starsToUnlock;
		this.previousLevelName = previousLevelName;

		this.earnedStars = 0;
		this.newStars = 0;

		// Only highScores is created here; the mutator and co-op tables stay null until LoadData
		// assigns them, so their Add methods need LoadData to run first.
		this.highScores = new List<LevelHighScore>();
	}

	public LevelNames levelName{ get; private set; }
	public string writtenLevelName { get; private set; }
	public int starsToUnlock { get; private set; }
	public LevelNames previousLevelName { get; private set; }

	public int earnedStars { get; private set; }
	public List<LevelHighScore> highScores { get; private set; }
    public int newStars { get; private set; }

	public List<LevelHighScore> mutatorHighScores { get; private set; }

	public List<LevelHighScore> coopHighScores { get; private set; }
	public List<LevelHighScore> coopMutatorHighScores { get; private set; }

	public void LoadData(int earnedStars, List<LevelHighScore> highScores, 
		List<LevelHighScore> mutatorHighScores, List<LevelHighScore> coopHighScores, List<LevelHighScore> coopMutatorHighScores)
    {
		this.earnedStars = earnedStars;
        // The lists are stored by reference, so later Add calls change the caller's lists too.
        this.highScores = highScores;
        
        this.mutatorHighScores = mutatorHighScores;

		this.coopHighScores = coopHighScores;
		this.coopMutatorHighScores = coopMutatorHighScores;

		Debug.Log("loaded " + earnedStars + " stars and " + highScores.Count + " highscores");

		// Each loop stops at the first entry that raises the star count, and the co-op loop starts
		// from whatever the first loop reached; e.g. 1 loaded star with scores [750, 400] becomes
		// 2 stars at the 750 entry.
		if (earnedStars < 3)
		{
			foreach (LevelHighScore highScore in highScores)
			{
				if (this.earnedStars <= 2 && highScore.score >= THREE_STAR_SCORE)
				{
					this.earnedStars = 3;
					break;
				}
				else if (this.earnedStars <= 1 && highScore.score >= TWO_STAR_SCORE)
				{
					this.earnedStars = 2;
					break;
				}
				else if (this.earnedStars <= 0 && highScore.score >= ONE_STAR_SCORE)
				{
					this.earnedStars = 1;
					break;
				}
			}

			foreach (LevelHighScore highScore in coopHighScores)
			{
				if (this.earnedStars <= 2 && highScore.score >= THREE_STAR_SCORE)
				{
					this.earnedStars = 3;
					break;
				}
				else if (this.earnedStars <= 1 && highScore.score >= TWO_STAR_SCORE)
				{
					this.earnedStars = 2;
					break;
				}
				else if (this.earnedStars <= 0 && highScore.score >= ONE_STAR_SCORE)
				{
					this.earnedStars = 1;
					break;
				}
			}
		}
    }

    public void AddScore(string name, int score)
    {
        bool addedFlag = false;
        for (int i = 0; i < highScores.Count; i++)
        {
            // Inserting before the first entry not above the new score keeps the list in
            // descending order and puts a tie ahead of older equal scores; e.g. adding 700 to
            // [900, 700, 500] gives [900, 700 (new), 700, 500].
            if (score >= highScores[i].score)
            {
                highScores.Insert(i, new LevelHighScore(name, score));
                addedFlag = true;
                break;
            }
        }

        // Reached when the list is empty or the score is below every entry.
        if (!addedFlag)
        {
            highScores.Add(new LevelHighScore(name, score));
        }

        if (highScores.Count > SCORE_LIST_LENGTH)
        {
            highScores.RemoveRange(SCORE_LIST_LENGTH, highScores.Count - SCORE_LIST_LENGTH);
        }
    }

    /// <summary>
    /// Only the highest tier reached applies, and newStars changes only when stars rise; e.g. 1
    /// star and a score of 920 give newStars 2 and earnedStars 3.
    /// </summary>
    public void AddHighestScoreForStar(int newHighestScore)
    {
        Debug.Log("Check star score: " + newHighestScore);
        if (earnedStars < 3 && newHighestScore >= THREE_STAR_SCORE)
        {

            Debug.Log("earned 3 stars");

            newStars = 3 - earnedStars;
            earnedStars = 3;
        }
        else if (earnedStars < 2 && newHighestScore >= TWO_STAR_SCORE)
        {

            Debug.Log("earned 2 stars");

            newStars = 2 - earnedStars;
			earnedStars = 2;
        }
        else if (earnedStars < 1 && newHighestScore >= ONE_STAR_SCORE)
        {

            Debug.Log("earned 1 stars");

            newStars = 1 - earnedStars;
            earnedStars = 1;
        }
    }

    public bool LevelLocked()
    {
        LevelInfo previousLevel = Singleton<LevelModel>.instance.allLevelInfo[previousLevelName];
        // A null previous level counts as locked; otherwise the level opens once that level's
        // stars reach starsToUnlock.
        if (previousLevel == null)
        {
            return true;
        }
        if (previousLevel.earnedStars >= starsToUnlock)
        {
            return false;
        }
        return true;
    }

	// MUTATOR

	public void AddMutatorScore(string name, int score)
	{
		// Same sorted insert and ten-entry cap as AddScore, on the mutator table.
		bool addedFlag = false;
		for (int i = 0; i < mutatorHighScores.Count; i++)
		{
			if (score >= mutatorHighScores[i].score)
			{
				mutatorHighScores.Insert(i, new LevelHighScore(name, score));
				addedFlag = true;
				break;
			}
		}

		if (!addedFlag)
		{
			mutatorHighScores.Add(new LevelHighScore(name, score));
		}

		if (mutatorHighScores.Count > SCORE_LIST_LENGTH)
		{
			mutatorHighScores.RemoveRange(SCORE_LIST_LENGTH, mutatorHighScores.Count - SCORE_LIST_LENGTH);
		}
	}

	/// <summary>
	/// Same as AddScore, but on the co-op table, which LoadData must have set.
	/// </summary>
	public void AddCoopScore(string name, int score)
	{
		bool addedFlag = false;
		for (int i = 0; i < coopHighScores.Count; i++)
		{
			if (score >= coopHighScores[i].score)
			{
				coopHighScores.Insert(i, new LevelHighScore(name, score));
				addedFlag = true;
				break;
			}
		}

		if (!addedFlag)
		{
			coopHighScores.Add(new LevelHighScore(name, score));
		}

		if (coopHighScores.Count > SCORE_LIST_LENGTH)
		{
			coopHighScores.RemoveRange(SCORE_LIST_LENGTH, coopHighScores.Count - SCORE_LIST_LENGTH);
		}
	}

	/// <summary>
	/// Same as AddScore, on the co-op mutator table.
	/// </summary>
	public void AddCoopMutatorScore(string name, int score)
	{
		bool addedFlag = false;
		for (int i = 0; i < coopMutatorHighScores.Count; i++)
		{
			if (score >= coopMutatorHighScores[i].score)
			{
				coopMutatorHighScores.Insert(i, new LevelHighScore(name, score));
				addedFlag = true;
				break;
			}
		}

		if (!addedFlag)
		{
			coopMutatorHighScores.Add(new LevelHighScore(name, score));
		}

		if (coopMutatorHighScores.Count > SCORE_LIST_LENGTH)
		{
			coopMutatorHighScores.RemoveRange(SCORE_LIST_LENGTH, coopMutatorHighScores.Count - SCORE_LIST_LENGTH);
		}
	}
}
