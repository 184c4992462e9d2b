/*
 * A singleton that builds the full hat catalogue on Awake, keyed by HatID, and answers questions
 * about it by level. Each entry ties a hat to one owner level and a star threshold from 0 to 3.
 * GetLevelHats filters the catalogue by owner, and GetNewHats compares a change in star count
 * against the thresholds to report hats that have just become available. Both read allHatInfo,
 * which stays null until Awake has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class HatModel : Singleton<HatModel>
{
    /// <summary>
    /// Assigned once in Initialize; the private setter keeps other classes from replacing the whole
    /// catalogue.
    /// </summary>
    public Dictionary<HatID, HatInfo> allHatInfo { get; private set; }

    void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so each HatID may appear only once. The last eight
    /// entries, wizardHat through moaiHat, all belong to Stonehenge at 0 stars, so HatInfo treats
    /// them as unlocked once Stonehenge is unlocked; alienMask is the exception and uses its own
    /// rule.
    /// </summary>
    void Initialize()
    {
        allHatInfo = new Dictionary<HatID, HatInfo>();
        // Each level follows a 0/1/2/3 star ladder. Stonehenge has two hats at 0, crown and
        // headband, then skull, headbandGolden and skullGolden at 1, 2 and 3.
        allHatInfo.Add(HatID.NullHat, new HatInfo(HatID.NullHat, LevelNames.Stonehenge, 0));
        allHatInfo.Add(HatID.crown, new HatInfo(HatID.crown, LevelNames.Stonehenge, 0));
        allHatInfo.Add(HatID.headband, new HatInfo(HatID.headband, LevelNames.Stonehenge, 0));
        allHatInfo.Add(HatID.skull, new HatInfo(HatID.skull, LevelNames.Stonehenge, 1));
        allHatInfo.Add(HatID.headbandGolden, new HatInfo(HatID.headbandGolden, LevelNames.Stonehenge, 2));
        allHatInfo.Add(HatID.skullGolden, new HatInfo(HatID.skullGolden, LevelNames.Stonehenge, 3));
        allHatInfo.Add(HatID.laurel, new HatInfo(HatID.laurel, LevelNames.Aqueduct, 0));
        allHatInfo.Add(HatID.militaryGolden, new HatInfo(HatID.militaryGolden, LevelNames.Aqueduct, 1));
        allHatInfo.Add(HatID.laurelGolden, new HatInfo(HatID.laurelGolden, LevelNames.Aqueduct, 2));
        allHatInfo.Add(HatID.military, new HatInfo(HatID.military, LevelNames.Aqueduct, 3));
        allHatInfo.Add(HatID.royalHat, new HatInfo(HatID.royalHat, LevelNames.Bayon, 0));
        allHatInfo.Add(HatID.mask, new HatInfo(HatID.mask, LevelNames.Bayon, 1));
        allHatInfo.Add(HatID.royalHatGolden, new HatInfo(HatID.royalHatGolden, LevelNames.Bayon, 2));
        allHatInfo.Add(HatID.maskGolden, new HatInfo(HatID.maskGolden, LevelNames.Bayon, 3));
        allHatInfo.Add(HatID.pharaoh, new HatInfo(HatID.pharaoh, LevelNames.GizaPyramid, 0));
        allHatInfo.Add(HatID.nefertiti, new HatInfo(HatID.nefertiti, LevelNames.GizaPyramid, 1));
        allHatInfo.Add(HatID.nefertitiGolden, new HatInfo(HatID.nefertitiGolden, LevelNames.GizaPyramid, 2));
        allHatInfo.Add(HatID.pharaohGolden, new HatInfo(HatID.pharaohGolden, LevelNames.GizaPyramid, 3));
        allHatInfo.Add(HatID.minotaur, new HatInfo(HatID.minotaur, LevelNames.Colosseum, 0));
        allHatInfo.Add(HatID.wings, new HatInfo(HatID.wings, LevelNames.Colosseum, 1));
        allHatInfo.Add(HatID.wingsGolden, new HatInfo(HatID.wingsGolden, LevelNames.Colosseum, 2));
        allHatInfo.Add(HatID.minotaurGolden, new HatInfo(HatID.minotaurGolden, LevelNames.Colosseum, 3));
        allHatInfo.Add(HatID.rapanui, new HatInfo(HatID.rapanui, LevelNames.EasterIsland, 0));
        allHatInfo.Add(HatID.rapanui_mask, new HatInfo(HatID.rapanui_mask, LevelNames.EasterIsland, 1));
        allHatInfo.Add(HatID.rapanuiGolden, new HatInfo(HatID.rapanuiGolden, LevelNames.EasterIsland, 2));
        allHatInfo.Add(HatID.rapanui_maskGolden, new HatInfo(HatID.rapanui_maskGolden, LevelNames.EasterIsland, 3));
        allHatInfo.Add(HatID.archersHaircut, new HatInfo(HatID.archersHaircut, LevelNames.GreatWall, 0));
        allHatInfo.Add(HatID.bambooHat, new HatInfo(HatID.bambooHat, LevelNames.GreatWall, 1));
        allHatInfo.Add(HatID.bambooHatGold, new HatInfo(HatID.bambooHatGold, LevelNames.GreatWall, 2));
        allHatInfo.Add(HatID.wizardHatGold, new HatInfo(HatID.wizardHatGold, LevelNames.GreatWall, 3));
        allHatInfo.Add(HatID.wizardHat, new HatInfo(HatID.wizardHat, LevelNames.Stonehenge, 0));
        allHatInfo.Add(HatID.roseCrown, new HatInfo(HatID.roseCrown, LevelNames.Stonehenge, 0));
        allHatInfo.Add(HatID.pilos, new HatInfo(HatID.pilos, LevelNames.Stonehenge, 0));
        allHatInfo.Add(HatID.neptunesCrown, new HatInfo(HatID.neptunesCrown, LevelNames.Stonehenge, 0));
        allHatInfo.Add(HatID.hedjet, new HatInfo(HatID.hedjet, LevelNames.Stonehenge, 0));
        allHatInfo.Add(HatID.deerAntlers, new HatInfo(HatID.deerAntlers, LevelNames.Stonehenge, 0));
        allHatInfo.Add(HatID.alienMask, new HatInfo(HatID.alienMask, LevelNames.Stonehenge, 0));
        allHatInfo.Add(HatID.moaiHat, new HatInfo(HatID.moaiHat, LevelNames.Stonehenge, 0));

    }

    public List<HatInfo> GetLevelHats(LevelNames level)
    {
        // A new list is built on every call and is empty when no hat names the level. Its order
        // follows the dictionary's enumeration, which Dictionary does not guarantee.
        List<HatInfo> levelHats = new List<HatInfo>();
        foreach (HatInfo info in allHatInfo.Values)
        {
            if (info.ownerLevel == level)
            {
                levelHats.Add(info);
            }
        }
        return levelHats;
    }

    /// <summary>
    /// returns list of newly unlocked hats
    /// </summary>
    public List<HatID> GetNewHats(List<LevelNames> newLevels, LevelNames thisLevel, int oldStars, int newStars)
    {
        // Returns an empty list unless the star count rose. For this level's hats, a threshold
        // counts if it lies in (oldStars, newStars]: going from 1 to 3 stars reports the hats
        // needing 2 and 3. A 0-star hat of this level never qualifies, because 0 > oldStars is
        // false for any oldStars of zero or more.
        List<HatID> result = new List<HatID>();
        // Levels unlocked in the same step are only checked inside this branch, so their hats are
        // reported only when the star count also rose.
        if (oldStars < newStars)
        {
            foreach (HatInfo info in allHatInfo.Values)
            {
                // Hats owned by thisLevel take this branch even if thisLevel also appears in
                // newLevels, so the zero-threshold rule below never applies to them.
                if (info.ownerLevel == thisLevel)
                {
                    if (info.starsToUnlock > oldStars && info.starsToUnlock <= newStars)
                    {
                        result.Add(info.hatID);
                    }
                }
                else if (info.starsToUnlock == 0 && newLevels.Contains(info.ownerLevel))
                {
                    // Only the 0-star hats of a newly unlocked level are reported; that level's
                    // higher thresholds still need stars earned there.
                    result.Add(info.hatID);
                }
            }
        }

        return result;
    }
}
