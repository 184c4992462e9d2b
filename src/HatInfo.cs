/*
 * An immutable record tying a hat to the level that awards it and the stars needed there.
 * IsUnlocked checks it against LevelModel's live progress.
 */
using InControl;

public class HatInfo
{

    public HatInfo(HatID hatID, LevelNames ownerLevel, int starsToUnlock)
    {
        this.hatID = hatID;
        this.ownerLevel = ownerLevel;
        this.starsToUnlock = starsToUnlock;
    }
    public HatID hatID { get; private set; }
    public LevelNames ownerLevel { get; private set; }
    public int starsToUnlock { get; private set; }

    /// <summary>
    /// NullHat is always unlocked, and alienMask follows LevelModel's own rule. Every other hat
    /// needs its level unlocked and earnedStars at or above starsToUnlock; for example, 2 earned
    /// stars unlocks the hats needing 0, 1 or 2.
    /// </summary>
    public bool IsUnlocked()
    {
        if (hatID == HatID.NullHat)
        {
            return true;
        }

        if (hatID == HatID.alienMask)
        {
            if (LevelModel.instance == null)
            {
                return false;
            }
            return LevelModel.instance.IsAlienMaskUnlocked();
        }
        LevelInfo ownerLevelInfo = LevelModel.instance.allLevelInfo[ownerLevel];
        if (ownerLevelInfo.LevelLocked())
        {

            return false;
        }
        return ownerLevelInfo.earnedStars >= starsToUnlock;
    }
}
