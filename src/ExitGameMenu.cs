/*
 * Menu whose retry, player setup, level select and main menu buttons each first clear the
 * remembered practice level when in practice mode, then ask the game controller to reload the
 * level or unload it toward a target full-screen menu. Start hides the multiplayer button when
 * fewer than two players are registered and links the remaining buttons directly. In practice mode
 * it also relabels the retry button with the current level's name.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitGameMenu : FullScreenMenu
{
    public Button mpButton;
    public Button northButton;
    public Button southButton;
    public Text retryButtonText;

    protected override void Start()
    {
        base.Start();

        // With under two registered players the middle button is hidden, so north and south are
        // linked to each other; Navigation is a struct, so each copy is edited and assigned back.
        if(Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() < 2)
        {
            mpButton.gameObject.SetActive(false);
            Navigation nav = northButton.navigation;
            nav.selectOnDown = southButton;
            northButton.navigation = nav;

            nav = southButton.navigation;
            nav.selectOnUp = northButton;
            southButton.navigation = nav;
        }

        if (Singleton<GameController>.instance.isPracticeMode)
            retryButtonText.text = "Play " + Singleton<LevelModel>.instance.allLevelInfo[Singleton<GameController>.instance.currentLevel].writtenLevelName;
    }

    private void ResetPractice()
    {
        // Only practice mode touches lastPracticeLevel; every button handler calls this before
        // leaving the level.
        if (Singleton<GameController>.instance.isPracticeMode)
            Singleton<MenuSystem>.instance.lastPracticeLevel = 0;
    }

    public void RetryButtonPressed()
    {
        Debug.Log("Retry");
        ResetPractice();
        Singleton<GameController>.instance.ReloadLevel();
    }

    public void PlayerSetUpPressed()
    {
        Debug.Log("Player Set Up");
        ResetPractice();
        // Cooperative mode with more than one team goes to the mega setup screen; any other case,
        // including a single cooperative team, goes to the regular setup screen.
        if (Singleton<MultiplayerController>.instance.isCooperativeMode && Singleton<MultiplayerController>.instance.teams.Count > 1)
            Singleton<GameController>.instance.UnloadLevel(FullScreenMenus.megaMultiplayerSetup);
        else
            Singleton<GameController>.instance.UnloadLevel(FullScreenMenus.multiplayerSetup);
    }

    public void LevelSelectButtonPressed()
    {
        Debug.Log("Level Select");
        ResetPractice();
        Singleton<GameController>.instance.UnloadLevel(FullScreenMenus.levelSelect);
    }

    public void MainMenuButtonPressed()
    {
        Debug.Log("Main Menu");
        ResetPractice();
        Singleton<GameController>.instance.UnloadLevel(FullScreenMenus.main);
        // Main menu also drops multiplayer data and controller pairings after requesting the
        // unload, so they do not carry into the next session.
        Singleton<MultiplayerController>.instance.ClearData();
        Singleton<ControllerInputManager>.instance.ClearControllerPairs();
    }
}
