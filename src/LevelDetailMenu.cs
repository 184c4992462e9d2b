/*
 * Shows one level before it starts. Initialize must run first: it stores the level and reads its
 * LevelInfo from LevelModel for the name and stars. Practice is shown only from one star up, and
 * the start and back buttons' navigation is rewired so pad movement skips the hidden practice
 * button.
 */
using UnityEngine;
using UnityEngine.UI;

// The chosen level before it starts: its name and stars; play it, or practise it once it has a star.
public class LevelDetailMenu : FullScreenMenu
{
    public Text levelNameText;
    public Button startButton;
    public Button practiceButton;
    public Button backButton;
    public GameObject starFG1;
    public GameObject starFG2;
    public GameObject starFG3;

    public LevelNames level { get; private set; }

    public void Initialize(LevelNames level)
    {
        this.level = level;
        Debug.Log("Level detail " + level);

        // Throws KeyNotFoundException if level is not among LevelModel's levels.
        LevelInfo info = Singleton<LevelModel>.instance.allLevelInfo[level];
        levelNameText.text = info.writtenLevelName;

        // Each star object is optional; for example, 2 earned stars show the first two and hide
        // the third.
        if (starFG1 != null)
            starFG1.SetActive(info.earnedStars >= 1);
        if (starFG2 != null)
            starFG2.SetActive(info.earnedStars >= 2);
        if (starFG3 != null)
            starFG3.SetActive(info.earnedStars >= 3);

        bool practiceOffered = IsPracticeUnlocked();
        practiceButton.gameObject.SetActive(practiceOffered);

        // Navigation is a struct, so it is copied, changed and assigned back, or the change would
        // be lost.
        Navigation nav = startButton.navigation;
        nav.selectOnDown = practiceOffered ? practiceButton : backButton;
        startButton.navigation = nav;

        nav = backButton.navigation;
        nav.selectOnUp = practiceOffered ? practiceButton : startButton;
        backButton.navigation = nav;
    }

    public bool IsPracticeUnlocked()
    {
        return Singleton<LevelModel>.instance.allLevelInfo[level].earnedStars >= 1;
    }

    public override Selectable GetSelectedButton()
    {
        return startButton;
    }

    public void StartButtonPressed()
    {
        Debug.Log("Enter level " + level);
        Singleton<GameController>.instance.EnterLevel(level, false);
    }

    public void PracticeButtonPressed()
    {
        // The stars are read again at press time, so practice is refused while the level has none.
        if (!IsPracticeUnlocked())
            return;

        Debug.Log("Practice level " + level);
        Singleton<GameController>.instance.EnterLevel(level, true);
    }
}
