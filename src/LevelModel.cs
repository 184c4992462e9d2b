/*
 * Holds the fixed list of levels, built in Awake, and each level's progress. allLevelInfo looks
 * levels up by name, while orderedLevels keeps the order in which they were added, which
 * GetOrderedLevelList and GetUnlockedLevels follow. Star totals decide which levels open and
 * whether the alien mask is earned. The save methods copy every high-score list both ways, so a
 * SaveDict and the live LevelInfo never share a list; loading clamps stars and gives levels
 * missing from the save empty progress.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The levels of the game, in the order they are played and opened, and the player's progress on each
/// (stars and high-score lists), saved as user data.
/// </summary>
public class LevelModel : Singleton<LevelModel>, ISavableUser
{
    /// <summary>
    /// Used for clamping loaded stars and for the alien mask threshold, 3 × 7 levels = 21 here.
    /// </summary>
    private const int MAX_STARS_PER_LEVEL = 3;

    public Dictionary<LevelNames, LevelInfo> allLevelInfo { get; private set; }

    private List<LevelNames> orderedLevels;

    void Awake()
    {
        // Awake runs before any Start, so the levels exist before SaveModel.Start loads the save
        // into them.
        Initialize();
    }

    void Initialize()
    {
        allLevelInfo = new Dictionary<LevelNames, LevelInfo>();
        orderedLevels = new List<LevelNames>();
        // Each level opens with enough stars earned on the level before it; the first is its own previous level, needing none.
        AddLevel(new LevelInfo(LevelNames.Stonehenge, "Stonehenge", 0, LevelNames.Stonehenge));
        AddLevel(new LevelInfo(LevelNames.Bayon, "Bayon", 1, LevelNames.Stonehenge));
        AddLevel(new LevelInfo(LevelNames.Aqueduct, "Aqueduct", 1, LevelNames.Bayon));
        AddLevel(new LevelInfo(LevelNames.EasterIsland, "Easter Island", 2, LevelNames.Aqueduct));
        AddLevel(new LevelInfo(LevelNames.Colosseum, "Colosseum", 2, LevelNames.EasterIsland));
        AddLevel(new LevelInfo(LevelNames.GizaPyramid, "Giza Pyramid", 2, LevelNames.Colosseum));
        AddLevel(new LevelInfo(LevelNames.GreatWall, "Great Wall", 2, LevelNames.GizaPyramid));
    }

    void AddLevel(LevelInfo info)
    {
        // Dictionary.Add throws on a repeated levelName, so each level can be listed only once.
        allLevelInfo.Add(info.levelName, info);
        orderedLevels.Add(info.levelName);
    }

    public List<LevelNames> GetOrderedLevelList()
    {
        // A copy, so callers cannot reorder or change the model's list.
        return new List<LevelNames>(orderedLevels);
    }

    public int GetTotalEarnedStars()
    {
        int total = 0;
        // Sums every level's stars; with no stars earned the total is 0.
        foreach (LevelInfo info in allLevelInfo.Values)
        {
            total += info.earnedStars;
        }
        return total;
    }

    /// <summary>
    /// The levels that open when the stars on level go from previousStars to newStars.
    /// </summary>
    public List<LevelNames> GetUnlockedLevels(LevelNames level, int previousStars, int newStars)
    {
        List<LevelNames> unlocked = new List<LevelNames>();
        foreach (LevelNames name in orderedLevels)
        {
            LevelInfo info = allLevelInfo[name];
            // Example: Bayon going 0→1 stars opens Aqueduct (previous Bayon, needs 1: 1 > 0 and 1
            // ≤ 1); going 1→2 lists it no more. The first level names itself as previous and is
            // excluded by the second test.
            if (info.previousLevelName == level && info.levelName != level
                && info.starsToUnlock > previousStars && info.starsToUnlock <= newStars)
            {
                unlocked.Add(name);
            }
        }
        return unlocked;
    }

    /// <summary>
    /// The alien mask is the reward for every star of every level. (The end-game screen announces it whenever the
    /// total grows while this holds, which happens once only with a threshold that is the most stars there are.)
    /// </summary>
    public bool IsAlienMaskUnlocked()
    {
        // With 7 levels this needs all 21 stars.
        return GetTotalEarnedStars() >= MAX_STARS_PER_LEVEL * allLevelInfo.Count;
    }

    public SaveDict GetSaveDictUser()
    {
        Dictionary<LevelNames, int> stars = new Dictionary<LevelNames, int>();
        Dictionary<LevelNames, List<LevelHighScore>> highScores = new Dictionary<LevelNames, List<LevelHighScore>>();
        Dictionary<LevelNames, List<LevelHighScore>> mutatorHighScores = new Dictionary<LevelNames, List<LevelHighScore>>();
        Dictionary<LevelNames, List<LevelHighScore>> coopHighScores = new Dictionary<LevelNames, List<LevelHighScore>>();
        Dictionary<LevelNames, List<LevelHighScore>> coopMutatorHighScores = new Dictionary<LevelNames, List<LevelHighScore>>();
        foreach (LevelInfo info in allLevelInfo.Values)
        {
            // The same level keys go into all five dicts, one entry per level.
            stars.Add(info.levelName, info.earnedStars);
            highScores.Add(info.levelName, Copy(info.highScores));
            mutatorHighScores.Add(info.levelName, Copy(info.mutatorHighScores));
            coopHighScores.Add(info.levelName, Copy(info.coopHighScores));
            coopMutatorHighScores.Add(info.levelName, Copy(info.coopMutatorHighScores));
        }

        SaveDict data = new SaveDict();
        data.Add("earnedStars", stars);
        data.Add("highScores", highScores);
        data.Add("mutatorHighScores", mutatorHighScores);
        data.Add("coopHighScores", coopHighScores);
        data.Add("coopMutatorHighScores", coopMutatorHighScores);
        return data;
    }

    public void LoadSaveDictUser(SaveDict saveDict)
    {
        // A key that is missing, or saved as another type, gives an empty dict, so each level
        // falls back to no progress.
        Dictionary<LevelNames, int> stars = saveDict.GetValueOrDefault("earnedStars", new Dictionary<LevelNames, int>());
        Dictionary<LevelNames, List<LevelHighScore>> highScores = saveDict.GetValueOrDefault("highScores", new Dictionary<LevelNames, List<LevelHighScore>>());
        Dictionary<LevelNames, List<LevelHighScore>> mutatorHighScores = saveDict.GetValueOrDefault("mutatorHighScores", new Dictionary<LevelNames, List<LevelHighScore>>());
        Dictionary<LevelNames, List<LevelHighScore>> coopHighScores = saveDict.GetValueOrDefault("coopHighScores", new Dictionary<LevelNames, List<LevelHighScore>>());
        Dictionary<LevelNames, List<LevelHighScore>> coopMutatorHighScores = saveDict.GetValueOrDefault("coopMutatorHighScores", new Dictionary<LevelNames, List<LevelHighScore>>());

        foreach (LevelInfo info in allLevelInfo.Values)
        {
            int earnedStars;
            // A level missing from the save leaves earnedStars at 0.
            stars.TryGetValue(info.levelName, out earnedStars);
            // Clamping keeps loaded stars within 0..3: a saved 5 loads as 3, a saved -1 as 0.
            info.LoadData(Mathf.Clamp(earnedStars, 0, MAX_STARS_PER_LEVEL), ListFor(highScores, info.levelName), ListFor(mutatorHighScores, info.levelName),
                ListFor(coopHighScores, info.levelName), ListFor(coopMutatorHighScores, info.levelName));
        }
    }

    static List<LevelHighScore> Copy(List<LevelHighScore> scores)
    {
        // Null becomes a new empty list; otherwise a new list holding the same entries.
        return scores == null ? new List<LevelHighScore>() : new List<LevelHighScore>(scores);
    }

    static List<LevelHighScore> ListFor(Dictionary<LevelNames, List<LevelHighScore>> lists, LevelNames level)
    {
        List<LevelHighScore> scores;
        // A missing level leaves scores null, which Copy turns into an empty list.
        lists.TryGetValue(level, out scores);
        return Copy(scores);
    }
}
