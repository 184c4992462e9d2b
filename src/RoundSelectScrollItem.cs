/*
 * Scroll item for one practice round. Initialize stores its level, round index and owning menu and
 * fills in its text and image, and the select button sends the round back to that menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoundSelectScrollItem : MonoBehaviour
{
    public Button selectButton;
    public Text selectButtonText;
    public Text levelName;
    public Image levelImage;

    public LevelNames myLevel
    {
        get;
        protected set;
    }

    public int myRoundNumber
    {
        get;
        protected set;
    }

    public PracticeSelectMenu myMenu
    {
        get;
        protected set;
    }

    public void Initialize(LevelNames levelName, int roundNumber, PracticeSelectMenu parentMenu)
    {
        myLevel = levelName;
        myMenu = parentMenu;
        myRoundNumber = roundNumber;
        LevelInfo currentLevelInfo = null;
        // If the level has no entry, currentLevelInfo stays null and the text and image are left
        // unchanged. Round 0 shows "Level 1" and loads the sprite named after the level with "_1"
        // appended from Resources.
        Singleton<LevelModel>.instance.allLevelInfo.TryGetValue(levelName, out currentLevelInfo);

        if (currentLevelInfo != null)
        {
            this.levelName.text = "Level " + (roundNumber + 1).ToString();
            levelImage.sprite = Resources.Load<Sprite>("Images/RoundSelectSprites/" + levelName.ToString() + "_" + (roundNumber + 1).ToString());
            selectButtonText.text = "Select";
        }
    }

    public void SelectButtonPressed()
    {
        myMenu.SelectLevel(myRoundNumber);
    }
    
}
