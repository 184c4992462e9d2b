/*
 * Each test boots the game and opens level select with Return. It then drives the screen with key
 * presses through Boot and reads state from the MenuSystem singleton. AssertOpen and AssertLocked
 * check one scroll item's widgets. Focus is checked by comparing buttons with the event system's
 * selected object. The second test writes stars, saves them and boots again from the same folder,
 * so the screen is built from the loaded save.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Level select from the main menu by the keys: open and locked levels, scrolling along, a level's detail, entering a level.
public class LevelSelectTests
{
    /// <summary>
    /// The singleton is looked up on every use, so no instance is held across a second Boot.Start.
    /// </summary>
    static MenuSystem Menus { get { return Singleton<MenuSystem>.instance; } }

    /// <summary>
    /// This is the object the keys act on. Tests compare it by reference with the button they
    /// expect to be focused.
    /// </summary>
    static GameObject Selected { get { return Menus.activeEventSystem.currentSelectedGameObject; } }

    static List<LevelSelectScrollItem> OpenLevelSelect()
    {
        // Return acts on the main menu's first button, which holds focus after boot.
        Boot.Press(KeyCode.Return, 1f);
        return ((LevelSelectMenu)Menus.GetFullScreenMenu(FullScreenMenus.levelSelect)).scrollListItems;
    }

    /// <summary>
    /// requirement reads as the previous level's earned stars over the stars needed. With no stars
    /// on Stonehenge, Bayon's item shows "0/1".
    /// </summary>
    static void AssertLocked(LevelSelectScrollItem item, string requirement, string previousLevel)
    {
        Assert.Equal("Locked", item.selectButtonText.text);
        Assert.True(item.lockedStarGroup.activeSelf);
        Assert.False(item.unlockedStarGroup.activeSelf);
        Assert.Equal(requirement, item.lockedStarRequirementText.text);
        Assert.Equal(previousLevel, item.previousLevelText.text);
    }

    static void AssertOpen(LevelSelectScrollItem item, int stars)
    {
        Assert.Equal("Select", item.selectButtonText.text);
        Assert.False(item.lockedImageGO.activeSelf);
        Assert.True(item.unlockedStarGroup.activeSelf);
        // The first `stars` star images are shown and the rest hidden. For example, stars = 2
        // expects {true, true, false}.
        Assert.Equal(new[] { stars >= 1, stars >= 2, stars >= 3 }, new[] { item.starFG1.activeSelf, item.starFG2.activeSelf, item.starFG3.activeSelf });
    }

    [Fact]
    public void SinglePlayerChoosesTheFirstLevelAndEntersItsLoading()
    {
        Boot.Start();
        List<LevelSelectScrollItem> items = OpenLevelSelect();

        // The items appear in the same order as LevelModel's ordered level list.
        Assert.Equal(Singleton<LevelModel>.instance.GetOrderedLevelList(), items.ConvertAll(item => item.myLevel));
        Assert.Equal("Stonehenge", items[0].levelName.text);
        AssertOpen(items[0], 0);
        AssertLocked(items[1], "0/1", "Stonehenge");
        Assert.Same(items[0].selectButton.gameObject, Selected);

        // Moving right both moves focus and scrolls the list. The chosen item goes to the centre
        // slot and the one before it moves to the left slot.
        Boot.Press(KeyCode.RightArrow);
        Assert.Same(items[1].selectButton.gameObject, Selected);
        LevelSelectMenu menu = items[0].myMenu;
        Assert.Equal(menu.centerItemPosition.localPosition, items[1].transform.localPosition);
        Assert.Equal(menu.leftItemPosition.localPosition, items[0].transform.localPosition);

        // Choosing a locked level does nothing: no detail screen opens and the game stays in
        // GameState.None.
        Boot.Press(KeyCode.Return);
        Assert.Null(Menus.GetFullScreenMenu(FullScreenMenus.levelDetail));
        Assert.Equal(GameState.None, Singleton<GameController>.instance.GetPresentState());

        Boot.Press(KeyCode.LeftArrow);
        Boot.Press(KeyCode.Return);
        LevelDetailMenu detail = (LevelDetailMenu)Menus.GetFullScreenMenu(FullScreenMenus.levelDetail);
        Assert.Equal(LevelNames.Stonehenge, detail.level);
        Assert.Equal("Stonehenge", detail.levelNameText.text);
        // Practice stays hidden while Stonehenge has no stars. The second test shows that one star
        // makes it appear.
        Assert.False(detail.practiceButton.gameObject.activeSelf);
        Assert.Same(detail.startButton.gameObject, Selected);

        // In single player, Start registers exactly one player. It then enters loading for the
        // chosen level, shows the loading screen with a tip, and closes level select.
        Boot.Press(KeyCode.Return, 0.2f);
        GameController game = Singleton<GameController>.instance;
        Assert.Equal(GameState.Loading, game.GetPresentState());
        Assert.Equal(LevelNames.Stonehenge, game.currentLevel);
        Assert.False(game.isPracticeMode);
        Assert.Equal(1, Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount());
        Assert.True(Menus.loadingScreenComponenet.gameObject.activeSelf);
        Assert.StartsWith("Push the monument piece", Menus.loadingScreenComponenet.tipText.text);
        Assert.Null(Menus.GetFullScreenMenu(FullScreenMenus.levelSelect));
    }

    [Fact]
    public void SavedStarsOpenTheNextLevelsAndALevelWithAStarOffersPractice()
    {
        string saveFolder = Boot.NewSaveFolder();
        Boot.Start(saveFolder);
        Dictionary<LevelNames, LevelInfo> levels = Singleton<LevelModel>.instance.allLevelInfo;
        // Stonehenge gets three stars while Bayon and Aqueduct get one each. Every level up to
        // Aqueduct is then open, and the next level needs two stars from Aqueduct.
        levels[LevelNames.Stonehenge].AddHighestScoreForStar(LevelInfo.THREE_STAR_SCORE);
        levels[LevelNames.Bayon].AddHighestScoreForStar(LevelInfo.ONE_STAR_SCORE);
        levels[LevelNames.Aqueduct].AddHighestScoreForStar(LevelInfo.ONE_STAR_SCORE);
        Singleton<SaveModel>.instance.Save(true);

        // Booting again from the same folder makes the screen read the progress from the save
        // instead of from memory.
        Boot.Start(saveFolder);
        List<LevelSelectScrollItem> items = OpenLevelSelect();

        AssertOpen(items[0], 3);
        AssertOpen(items[1], 1);
        AssertOpen(items[2], 1);
        // Aqueduct has 1 of the 2 stars this level needs, so it shows "1/2".
        AssertLocked(items[3], "1/2", "Aqueduct");

        Boot.Press(KeyCode.RightArrow);
        Boot.Press(KeyCode.Return);
        LevelDetailMenu detail = (LevelDetailMenu)Menus.GetFullScreenMenu(FullScreenMenus.levelDetail);
        Assert.True(detail.practiceButton.gameObject.activeSelf);

        // Escape closes the detail and returns focus to the item that opened it.
        Boot.Press(KeyCode.Escape);
        Assert.Same(items[1].selectButton.gameObject, Selected);
        Boot.Press(KeyCode.Return);
        // Down from the focused Start button reaches Practice.
        Boot.Press(KeyCode.DownArrow);
        Assert.Same(detail.practiceButton.gameObject, Selected);

        Boot.Press(KeyCode.Return, 0.2f);
        GameController game = Singleton<GameController>.instance;
        Assert.Equal(GameState.Loading, game.GetPresentState());
        Assert.Equal(LevelNames.Bayon, game.currentLevel);
        Assert.True(game.isPracticeMode);
    }
}
