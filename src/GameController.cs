/*
 * Runs a level session from start to finish: loading, a pre-game ready phase, a cycle of rounds
 * with scoring, the end of the game, and unloading. EnterLevel starts the LoadLevel coroutine.
 * LoadLevel additively loads a "<level>Lighting" scene, then one "<level>Content" copy per player
 * (or per team in cooperative mode), and fills the per-index camera, level, round controller and
 * score dictionaries. It then hands off to a state machine whose *_Enter and *_Update methods move
 * through StartGame, StartRound, InRound, EndRound and then either EndGame or PracticeSelect.
 * UnloadLevel and ReloadLevel stop all of this, reset pause state, destroy what was built and
 * unload the Lighting scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using InControl;
using MonsterLove.StateMachine;

/// <summary>
/// Singleton that owns the game flow. The state methods below are never called directly in this
/// class; the state machine calls them by name when the matching GameState is entered or updated.
/// </summary>
public class GameController : Singleton<GameController>
{
    /// <summary>
    /// Bound to this component in Awake. Every transition in this class goes through it, so the
    /// current GameState also decides whether pausing is allowed.
    /// </summary>
    private StateMachine<GameState> gameStateMachine;

    // Cameras, levels, and round controllers index by player
    private Dictionary<int, GameCamera> playerCameras;
    //Dummy cameras to be used for coop mode, but still render each of their rects on the level
    private Dictionary<int, GameCamera> dummyCameras;
    /// <summary>
    /// Keyed by player index in normal mode and by team index in cooperative mode; each entry is
    /// the LevelDefinition found among the root objects of that slot's content copy.
    /// </summary>
    private Dictionary<int, LevelDefinition> playerLevels;
    /// <summary>
    /// Built at the end of LoadLevel with the same keys as playerLevels; EndRound and
    /// FinishEndRoundSequence read roundNumber from key 0 as the shared round counter.
    /// </summary>
    private Dictionary<int, RoundController> playerRoundControllers;
    /// <summary>
    /// Ten zero scores per slot, one per round; EndRound writes into these lists and totals them,
    /// and EndGame sums them again for the final ranking.
    /// </summary>
    private Dictionary<int, List<int>> playerScores;

    // Current pause state
    private bool paused = false;
    /// <summary>
    /// Records whether the scoreboard was showing when the game paused, so UnpauseGame can bring it
    /// back after ClearAllMenus has hidden every menu.
    /// </summary>
    private bool scoreboardActiveOnPause;

    // If in practice mode
    public bool isPracticeMode { get; protected set; }

    /// <summary>
    /// Reads the state machine's current state, for callers outside this class that need to know
    /// the phase of play.
    /// </summary>
    public GameState GetPresentState()
    {
        return gameStateMachine.State;
    }
    /// <summary>
    /// Set by EnterLevel. Its enum name is the prefix of the "Lighting" and "Content" scene names,
    /// so unload and reload use it to find the scene to remove.
    /// </summary>
    public LevelNames currentLevel { get; protected set; }

    // Use this for initialization
    void Awake()
    {
        // Initialize(this) binds the state machine to this component so it can find the
        // GameState-named methods; starting in None keeps PauseGame blocked until a level is
        // entered.
        gameStateMachine = StateMachine<GameState>.Initialize(this);
        gameStateMachine.ChangeState(GameState.None);
    }

    /// <summary>
    /// Polls every frame for a pause request from the keyboard or from any controller. The paused
    /// flag stops a second request while the pause menu is already up.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !paused)
        {
            PauseGame();
        }

        // Checks each InControl device's Command button, so a controller that was never paired
        // with a player can still open the pause menu.
        foreach (var device in InputManager.Devices)
        {
            if (device.CommandWasPressed && !paused)
            {
                PauseGame();   
            }
        }
    }

    /// <summary>
    /// Requests a pause. It does nothing during loading, before a level exists, at the start of the
    /// game, on the end screen or in practice selection, because those phases manage their own
    /// menus.
    /// </summary>
    public void PauseGame()
    {
        // Only InRound, StartRound, EndRound and any other state not named here can pause; for
        // example, pausing while in None or Loading has no effect.
        if (gameStateMachine.State != GameState.Loading && gameStateMachine.State != GameState.None && gameStateMachine.State != GameState.EndGame && gameStateMachine.State != GameState.StartGame && gameStateMachine.State != GameState.PracticeSelect)
        {
            paused = true;
            scoreboardActiveOnPause = Singleton<MenuSystem>.instance.ScoreboardActive();
            if (scoreboardActiveOnPause)
            {
                Singleton<MenuSystem>.instance.HideScoreboard();
            }
            // A time scale of zero freezes time-scaled updates and WaitForSeconds waits in the
            // state coroutines, such as the EndRound staging, until UnpauseGame restores it.
            Time.timeScale = 0.0f;
            Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.pauseMenu);
        }
    }

    /// <summary>
    /// Reverses PauseGame. ClearAllMenus removes the pause menu, and the scoreboard is shown again
    /// only if it was visible when the pause began.
    /// </summary>
    public void UnpauseGame()
    {
        paused = false;
        Time.timeScale = 1.0f;
        Singleton<MenuSystem>.instance.ClearAllMenus();
        if (scoreboardActiveOnPause)
        {
            Singleton<MenuSystem>.instance.ShowScoreboard();
        }
    }

    /// <summary>
    /// Leaves the current level and returns to a menu. Order matters here: the state is forced to
    /// None first so no state method reacts to the teardown, and coroutines are stopped before
    /// objects are destroyed so no loading step runs against destroyed objects.
    /// </summary>
    public void UnloadLevel(FullScreenMenus next)
    {
        // Overwrite forces the switch to None right away instead of waiting for a running Enter
        // coroutine to finish.
        gameStateMachine.ChangeState(GameState.None, StateTransition.Overwrite);
        // Stops every coroutine this component started, including a LoadLevel still in progress
        // and state coroutines such as EndRound_Enter.
        StopAllCoroutines();

        // in case you pressed pause before ending the level, this fixes the game resuming
        CheckPauseFix();

        // Destroys cameras, levels and round controllers and empties the score lists before the
        // scene unload begins.
        ClearAllOnUnload();
        AudioController.instance.musicPlayer.SwitchToMenuMusic();
        // Started after StopAllCoroutines on purpose, so this coroutine itself is not stopped.
        StartCoroutine(UnloadLevelAndSwitchToMenu(next));
    }

    /// <summary>
    /// Spreads the teardown across frames: menus are cleared first, then the Lighting scene is
    /// unloaded, then sounds are flushed, and finally unused assets are released before the next
    /// menu appears.
    /// </summary>
    IEnumerator UnloadLevelAndSwitchToMenu(FullScreenMenus next)
    {
        Singleton<MenuSystem>.instance.ShowBackground();
        Singleton<MenuSystem>.instance.ClearAllMenus();
        Singleton<MenuSystem>.instance.AbsolutelyClearScoreboard();
        yield return null;
        // The content copies were merged into the Lighting scene during loading, so unloading this
        // one scene removes everything the level brought in.
        SceneManager.UnloadScene(currentLevel.ToString() + "Lighting");
        yield return null;
        // Waits a frame after the unload before flushing loaded sounds, so objects from the
        // removed scene are gone before their sounds are released.
        AudioController.instance.FlushLoadedSoundEnum();
        yield return null;
        // Asset release is asynchronous. The loop yields until it finishes, so the next menu is
        // only shown once the level's assets are freed.
        AsyncOperation unloader = Resources.UnloadUnusedAssets();
        while (!unloader.isDone)
        {
            yield return null;
        }

        // Only a return to the main menu forgets the registered players, controller pairings and
        // cooperative mode; other menus keep the same lineup for the next level.
        if (next == FullScreenMenus.main)
        {
            Singleton<MultiplayerController>.instance.ClearData();
            Singleton<ControllerInputManager>.instance.ClearControllerPairs();
            Singleton<MultiplayerController>.instance.SetCooperativeMode(false);
        }

        Singleton<MenuSystem>.instance.SwitchToMenu(next);
    }

    /// <summary>
    /// Restarts the same level with the same players. It follows UnloadLevel's teardown but skips
    /// the menu music, the asset unload and the clearing of multiplayer data.
    /// </summary>
    public void ReloadLevel()
    {
        gameStateMachine.ChangeState(GameState.None, StateTransition.Overwrite);
        StopAllCoroutines();

        // in case you pressed pause before ending the level, this fixes the game resuming
        CheckPauseFix();

        ClearAllOnUnload();
        StartCoroutine(ReloadHelp());
    }

    /// <summary>
    /// Removes the Lighting scene, which holds the merged level content, and then loads the level
    /// again from scratch.
    /// </summary>
    IEnumerator ReloadHelp()
    {
        Singleton<MenuSystem>.instance.ShowBackground();
        Singleton<MenuSystem>.instance.ClearAllMenus();
        Singleton<MenuSystem>.instance.AbsolutelyClearScoreboard();
        yield return null;
        SceneManager.UnloadScene(currentLevel.ToString() + "Lighting");
        yield return null;
        // The second argument is false, so a reload always leaves practice mode even if the
        // session being reloaded was a practice session.
        EnterLevel(currentLevel, false);
    }

    /// <summary>
    /// Destroys per-slot objects and empties the dictionaries but keeps the dictionary instances.
    /// Each dictionary is null-checked because unload can happen before LoadLevel has created them.
    /// </summary>
    void ClearAllOnUnload()
    {
        if (playerCameras != null)
        {
            foreach (KeyValuePair<int, GameCamera> pair in playerCameras)
            {
                if (pair.Value != null)
                {
                    Destroy(pair.Value.gameObject);
                }
            }
            playerCameras.Clear();
        }

        if (playerLevels != null)
        {
            foreach (KeyValuePair<int, LevelDefinition> pair in playerLevels)
            {
                if (pair.Value != null)
                {
                    Destroy(pair.Value.gameObject);
                }
            }
            playerLevels.Clear();
        }

        if (playerRoundControllers != null)
        {
            foreach (KeyValuePair<int, RoundController> pair in playerRoundControllers)
            {
                // A controller is destroyed only when it has a current round, and that round's
                // inputs are turned off first.
                if (pair.Value != null && pair.Value.currentRound != null)
                {
                    pair.Value.currentRound.ToggleInputsEnabled(false);
                    Destroy(pair.Value.gameObject);
                }
            }
            playerRoundControllers.Clear();
        }

        // Each score list is emptied before the dictionary is cleared, and LoadLevel builds fresh
        // lists next time.
        if (playerScores != null)
        {
            foreach (KeyValuePair<int, List<int>> pair in playerScores)
            {
                if (pair.Value != null)
                {
                    pair.Value.Clear();
                }
            }
            playerScores.Clear();
        }
    }

    /// <summary>
    /// Resets pause state without going through UnpauseGame, so no menus are cleared or shown. Time
    /// scale returns to 1 so teardown and the next load's waits are not frozen, and
    /// scoreboardActiveOnPause is reset so a later unpause does not bring the scoreboard back.
    /// </summary>
    void CheckPauseFix()
    {
        if (paused)
        {
            paused = false;
            scoreboardActiveOnPause = false;
            Time.timeScale = 1.0f;
        }
        Singleton<MenuSystem>.instance.AbsolutelyClearScoreboard();
    }

    /// <summary>
    /// Entry point for starting a level. It records the mode and the level, moves to Loading (which
    /// blocks pausing), makes sure there is at least one player, and starts LoadLevel with the
    /// player count taken at this moment.
    /// </summary>
    public void EnterLevel(LevelNames levelName, bool isPracticeMode = false)
    {
        this.isPracticeMode = isPracticeMode;
        gameStateMachine.ChangeState(GameState.Loading);

        // With no registered players, a single player is added on ControllerID.Any, and the
        // joystick flag is set so extra controllers can be added; EndGame_Enter turns that flag
        // off again.
        if (Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() == 0)
        {
            // Add a player if there is none
            Singleton<MultiplayerController>.instance.AddPlayer(Singleton<MultiplayerController>.instance.singlePlayerName, ControllerID.Any);
            //Enable joycon check only if there is one player
            ControllerInputManager.JOYSTICKS_ADD_CONTROLLER = true;
        }

        currentLevel = levelName;
        Singleton<MenuSystem>.instance.ClearAllMenus();
        // The count passed here is the registered player count, even in cooperative mode;
        // LoadLevel uses it only for the normal-mode viewport layout.
        StartCoroutine(LoadLevel(Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount(), levelName));
    }

    /// <summary>
    /// Builds the level over many frames while driving the loading bar from 0 to 1. Lighting takes
    /// the bar to 0.1 and then 0.15, the content copies take it to 0.75, camera layout takes it to
    /// 0.8, and the in-game UI, round controllers and scores fill in the rest before the state
    /// becomes StartGame.
    /// </summary>
    IEnumerator LoadLevel(int playerCount, LevelNames levelName)
    {
        if (Singleton<MenuSystem>.instance.activeBackground != null)
        {
            Singleton<MenuSystem>.instance.activeBackground.RampDownMovers();
        }

        // Move stuff in
        float percent = 0.0f;
        Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);
        Singleton<MenuSystem>.instance.loadingScreenComponenet.gameObject.SetActive(true);
        // Waits until the loading screen has finished animating in before any scene loading
        // starts.
        yield return StartCoroutine(Singleton<MenuSystem>.instance.loadingScreenComponenet.MoveBitsIn());

        // Load the lighting once
        float portionPercent = 0.1f;
        // The Lighting scene is loaded once and shared by all copies. Its progress is scaled into
        // the first 10% of the bar.
        AsyncOperation ao = SceneManager.LoadSceneAsync(levelName.ToString() + "Lighting", LoadSceneMode.Additive);
        while (!ao.isDone)
        {
            // Unity's scene-load progress reaches 0.9 before activation, so dividing by 0.9 and
            // clamping maps that point to a full 1.
            float progress = Mathf.Clamp01(ao.progress / 0.9f);
            Debug.Log("Loading lighting progress: " + (progress * 100) + "%");
            Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent + (progress * portionPercent));
            yield return null;
        }

        percent = portionPercent;
        Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);
        yield return null;
        // After the bar is set to 0.1 and one frame is yielded, it moves to 0.15, which is the
        // base for the content loading slice.
        percent = 0.15f;
        Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);

        // Making Lighting the active scene means objects created later in code, such as the dummy
        // cameras and round controllers, are placed in it and are removed when it is unloaded.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(levelName.ToString() + "Lighting"));

        // Load all the content
        playerLevels = new Dictionary<int, LevelDefinition>();
        playerCameras = new Dictionary<int, GameCamera>();

        yield return null;

        // The content copies share a 0.6 slice of the bar, divided evenly among the teams.
        portionPercent = 0.6f;
        if(Singleton<MultiplayerController>.instance.isCooperativeMode)
        {
            for (int i = 0; i < Singleton<MultiplayerController>.instance.teams.Count; i++)
            {
                // With several teams, 35% of each team's share goes to loading and 35% to
                // offsetting. For example, with 2 teams, loadPortion = 0.35 × 0.6 / 2 = 0.105, so
                // the bar moves 0.15 → 0.255 → 0.36 for team 0 and then jumps to 0.45 when percent
                // gains 0.6 / 2. With one team, loadPortion is 0.42 and offsetPortion is 0.
                float loadPortion = Singleton<MultiplayerController>.instance.teams.Count <= 1 ? 0.7f * portionPercent : 0.35f * portionPercent;
                float offsetPortion = Singleton<MultiplayerController>.instance.teams.Count <= 1 ? 0.0f * portionPercent : 0.35f * portionPercent;

                loadPortion /= Mathf.Max(1, Singleton<MultiplayerController>.instance.teams.Count);
                offsetPortion /= Mathf.Max(1, Singleton<MultiplayerController>.instance.teams.Count);

                // The same Content scene is loaded again for each team. Because each previous copy
                // has already been merged away, only one scene with this name exists when it is
                // looked up below.
                ao = SceneManager.LoadSceneAsync(levelName.ToString() + "Content", LoadSceneMode.Additive);
                while (!ao.isDone)
                {
                    float progress = Mathf.Clamp01(ao.progress / 0.9f);
                    Debug.Log("Loading content progress: " + (progress * 100) + "%");
                    Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent + (progress * loadPortion));
                    yield return null;
                }

                Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent + loadPortion);
                yield return null;

                // Finds the copy that just finished loading, by name, so its root objects can be
                // moved and searched.
                Scene lastLoaded = SceneManager.GetSceneByName(levelName.ToString() + "Content");
                // Spacing between copies; the two named levels use double the usual distance of
                // 520.
                float offsetAmount = (levelName == LevelNames.EasterIsland || levelName == LevelNames.GreatWall) ? 1040.0f : 520.0f;
                Vector3 offset = Vector3.zero;
                // Places the copies in the four x/z quadrants around the origin: index 0 at (-a,
                // -a), 1 at (+a, -a), 2 at (-a, +a), 3 at (+a, +a). An index of 4 or more keeps a
                // zero offset.
                if (i == 0)
                {
                     offset = new Vector3(-offsetAmount, 0.0f, -offsetAmount);
                }
                else if (i == 1)
                {
                    offset = new Vector3(offsetAmount, 0.0f, -offsetAmount);
                }
                else if (i == 2)
                {
                    offset = new Vector3(-offsetAmount, 0.0f, offsetAmount);
                }
                else if (i == 3)
                {
                    offset = new Vector3(offsetAmount, 0.0f, offsetAmount);
                }

                foreach (GameObject go in lastLoaded.GetRootGameObjects())
                {
                    // A single copy stays where it was authored; copies are only spread out when
                    // there is more than one.
                    if (Singleton<MultiplayerController>.instance.teams.Count > 1)
                    {
                        go.transform.position += offset;
                    }

                    // The root object with a LevelDefinition becomes this slot's level, and its
                    // bounding cube is switched on.
                    LevelDefinition ld = go.GetComponent<LevelDefinition>();
                    if (ld != null)
                    {
                        playerLevels[i] = ld;
                        ld.boundingCube.SetActive(true);
                    }

                    GameCamera gc = go.GetComponent<GameCamera>();
                    if (gc != null)
                    {
                        playerCameras[i] = gc;
                    }
                }
                Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent + loadPortion + offsetPortion);
                yield return null;

                // Moves every object of this copy into the Lighting scene, which removes the
                // Content scene and frees its name for the next iteration.
                SceneManager.MergeScenes(lastLoaded, SceneManager.GetSceneByName(levelName.ToString() + "Lighting"));
                // Moves the bar base to the end of this slot's share. For example, with 2 teams it
                // goes 0.15 → 0.45 → 0.75.
                percent += portionPercent / Mathf.Max(1, Singleton<MultiplayerController>.instance.teams.Count);
                Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);
                yield return null;
            }
        }
        else
        {
            // Same steps as the cooperative branch, but with one copy per registered player, and
            // the slice is divided by the player count instead of the team count.
            for (int i = 0; i < Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount(); i++)
            {
                float loadPortion = Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() <= 1 ? 0.7f * portionPercent : 0.35f * portionPercent;
                float offsetPortion = Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() <= 1 ? 0.0f * portionPercent : 0.35f * portionPercent;

                loadPortion /= Mathf.Max(1, Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount());
                offsetPortion /= Mathf.Max(1, Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount());

                ao = SceneManager.LoadSceneAsync(levelName.ToString() + "Content", LoadSceneMode.Additive);
                while (!ao.isDone)
                {
                    float progress = Mathf.Clamp01(ao.progress / 0.9f);
                    Debug.Log("Loading content progress: " + (progress * 100) + "%");
                    Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent + (progress * loadPortion));
                    yield return null;
                }

                Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent + loadPortion);
                yield return null;

                Scene lastLoaded = SceneManager.GetSceneByName(levelName.ToString() + "Content");
                float offsetAmount = (levelName == LevelNames.EasterIsland || levelName == LevelNames.GreatWall) ? 1040.0f : 520.0f;
                Vector3 offset = Vector3.zero;
                if (i == 0)
                {
                    offset = new Vector3(-offsetAmount, 0.0f, -offsetAmount);
                }
                else if (i == 1)
                {
                    offset = new Vector3(offsetAmount, 0.0f, -offsetAmount);
                }
                else if (i == 2)
                {
                    offset = new Vector3(-offsetAmount, 0.0f, offsetAmount);
                }
                else if (i == 3)
                {
                    offset = new Vector3(offsetAmount, 0.0f, offsetAmount);
                }

                foreach (GameObject go in lastLoaded.GetRootGameObjects())
                {
                    if (Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() > 1)
                    {
                        go.transform.position += offset;
                    }

                    LevelDefinition ld = go.GetComponent<LevelDefinition>();
                    if (ld != null)
                    {
                        playerLevels[i] = ld;
                        ld.boundingCube.SetActive(true);
                    }

                    GameCamera gc = go.GetComponent<GameCamera>();
                    if (gc != null)
                    {
                        playerCameras[i] = gc;
                    }
                }
                Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent + loadPortion + offsetPortion);
                yield return null;

                SceneManager.MergeScenes(lastLoaded, SceneManager.GetSceneByName(levelName.ToString() + "Lighting"));
                percent += portionPercent / Mathf.Max(1, Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount());
                Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);
                yield return null;
            }
        }
        

        // Content loading is done at 0.75; the bar jumps to 0.8 before the viewport layout is set.
        percent = 0.8f;
        Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);
        yield return null;



       
        //setup dummy camera
        if(Singleton<MultiplayerController>.instance.isCooperativeMode)
        {
            // One clone of team 0's camera is made for each registered player, keyed by player ID.
            // These clones are what each player sees during the ready phase.
            dummyCameras = new Dictionary<int, GameCamera>();

            //Create dummyCameras to render rect of each player on all the levels
            int playerID;
            for (playerID = 0; playerID < Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount(); playerID++)
            {
                // Every dummy camera is cloned from playerCameras[0], whatever team its player is
                // on. StartGame_Enter moves each clone to its own spot later.
                GameObject instantiatedCameraGO = Instantiate(playerCameras[0].gameObject);
                dummyCameras[playerID] = instantiatedCameraGO.GetComponent<GameCamera>();
            }


            // Now position the cameras
            if (Singleton<MultiplayerController>.instance.teams.Count == 1)
            {
                // One team gets the full screen. The rect values are normalized viewport
                // coordinates with the origin at the bottom left.
                Rect firstCameraRect = playerCameras[0].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 1.0f;
                firstCameraRect.height = 1.0f;
                playerCameras[0].camera.rect = firstCameraRect;
            }
            else if (Singleton<MultiplayerController>.instance.teams.Count == 2)
            {
                // Two teams split the screen into a left half and a right half, each the full
                // height.
                Rect firstCameraRect = playerCameras[0].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 1.0f;
                playerCameras[0].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[1].camera.rect;
                firstCameraRect.x = 0.5f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 1.0f;
                playerCameras[1].camera.rect = firstCameraRect;
            }
            else if (Singleton<MultiplayerController>.instance.teams.Count == 3)
            {
                // Three teams take the top-left, top-right and bottom-left quarters; the
                // bottom-right quarter is left empty.
                Rect firstCameraRect = playerCameras[0].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.5f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[0].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[1].camera.rect;
                firstCameraRect.x = 0.5f;
                firstCameraRect.y = 0.5f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[1].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[2].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[2].camera.rect = firstCameraRect;
            }
            else
            {
                // Four or more teams use all four quarters. Only indices 0 to 3 get a rect.
                Rect firstCameraRect = playerCameras[0].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.5f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[0].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[1].camera.rect;
                firstCameraRect.x = 0.5f;
                firstCameraRect.y = 0.5f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[1].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[2].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[2].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[3].camera.rect;
                firstCameraRect.x = 0.5f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[3].camera.rect = firstCameraRect;
            }

            //Hide actual cameras
            foreach (GameCamera cam in playerCameras.Values)
            {
                // The real cameras are switched off so only the dummy cameras render during the
                // ready phase; StartGame_Enter turns them back on afterwards.
                cam.gameObject.SetActive(false);
            }

            //Store the cameras rectangles (to lookup in each teams split)
            List<Rect> playerCameraRects = new List<Rect>();
            // The rects are read after they have been set, so playerCameraRects holds each team's
            // screen area in the order of playerCameras.Values.
            foreach (GameCamera gc in playerCameras.Values)
            {
                playerCameraRects.Add(gc.camera.rect);
            }

            // Position the dummyCameras in the appropriate spot for their teams
            for (int teamID = 0; teamID < Singleton<MultiplayerController>.instance.teams.Count; teamID++)
            {
                // Each team's players share the screen area of that team's camera, and the
                // subdivisions below are fractions of it.
                Rect cameraSpaceRect = playerCameraRects[teamID];
                int playersOnTeam = Singleton<MultiplayerController>.instance.teams[teamID].Count;

                //Get list of dummyCameras for team
                List<GameCamera> dummyCamerasForThisTeam = new List<GameCamera>();
                // The team list holds player IDs, which are the keys of dummyCameras.
                foreach (int i in Singleton<MultiplayerController>.instance.teams[teamID])
                {
                    dummyCamerasForThisTeam.Add(dummyCameras[i]);
                }

                // A lone player takes the whole of the team's area.
                if (playersOnTeam == 1)
                {
                    Rect teamCameraRect = dummyCamerasForThisTeam[0].camera.rect;
                    teamCameraRect.x = cameraSpaceRect.x;
                    teamCameraRect.y = cameraSpaceRect.y;
                    teamCameraRect.width = cameraSpaceRect.width;
                    teamCameraRect.height = cameraSpaceRect.height;
                    dummyCamerasForThisTeam[0].camera.rect = teamCameraRect;
                }
                else if (playersOnTeam == 2)
                {
                    // With two teams, each area is a tall half, so it is split top and bottom. For
                    // example, team 1's area at x = 0.5, w = 0.5, h = 1 gives the first player y =
                    // 0.5, h = 0.5 and the second player y = 0, h = 0.5.
                    if (Singleton<MultiplayerController>.instance.teams.Count == 2)
                    {
                        Rect teamCameraRect = dummyCamerasForThisTeam[0].camera.rect;
                        teamCameraRect.x = cameraSpaceRect.x;
                        teamCameraRect.y = cameraSpaceRect.y + 0.5f * cameraSpaceRect.height;
                        teamCameraRect.width = 1.0f * cameraSpaceRect.width;
                        teamCameraRect.height = 0.5f * cameraSpaceRect.height;
                        dummyCamerasForThisTeam[0].camera.rect = teamCameraRect;

                        teamCameraRect = dummyCamerasForThisTeam[1].camera.rect;
                        teamCameraRect.x = cameraSpaceRect.x;
                        teamCameraRect.y = cameraSpaceRect.y;
                        teamCameraRect.width = 1.0f * cameraSpaceRect.width;
                        teamCameraRect.height = 0.5f * cameraSpaceRect.height;
                        dummyCamerasForThisTeam[1].camera.rect = teamCameraRect;
                    }
                    else
                    {
                        // Otherwise the area is split into a left half and a right half.
                        Rect teamCameraRect = dummyCamerasForThisTeam[0].camera.rect;
                        teamCameraRect.x = cameraSpaceRect.x;
                        teamCameraRect.y = cameraSpaceRect.y;
                        teamCameraRect.width = 0.5f * cameraSpaceRect.width;
                        teamCameraRect.height = 1.0f * cameraSpaceRect.height;
                        dummyCamerasForThisTeam[0].camera.rect = teamCameraRect;

                        teamCameraRect = dummyCamerasForThisTeam[1].camera.rect;
                        teamCameraRect.x = cameraSpaceRect.x + 0.5f * cameraSpaceRect.width;
                        teamCameraRect.y = cameraSpaceRect.y;
                        teamCameraRect.width = 0.5f * cameraSpaceRect.width;
                        teamCameraRect.height = 1.0f * cameraSpaceRect.height;
                        dummyCamerasForThisTeam[1].camera.rect = teamCameraRect;
                    }
                }
                else if (playersOnTeam == 3)
                {
                    // The first two players take the top quarters of the area.
                    Rect teamCameraRect = dummyCamerasForThisTeam[0].camera.rect;
                    teamCameraRect.x = cameraSpaceRect.x;
                    teamCameraRect.y = cameraSpaceRect.y + 0.5f * cameraSpaceRect.height;
                    teamCameraRect.width = 0.5f * cameraSpaceRect.width;
                    teamCameraRect.height = 0.5f * cameraSpaceRect.height;
                    dummyCamerasForThisTeam[0].camera.rect = teamCameraRect;

                    teamCameraRect = dummyCamerasForThisTeam[1].camera.rect;
                    teamCameraRect.x = cameraSpaceRect.x + 0.5f * cameraSpaceRect.width;
                    teamCameraRect.y = cameraSpaceRect.y + 0.5f * cameraSpaceRect.height;
                    teamCameraRect.width = 0.5f * cameraSpaceRect.width;
                    teamCameraRect.height = 0.5f * cameraSpaceRect.height;
                    dummyCamerasForThisTeam[1].camera.rect = teamCameraRect;

                    // With a single team, the third player takes the bottom-left quarter. With
                    // more teams, it gets the full width of the bottom half.
                    if (Singleton<MultiplayerController>.instance.teams.Count < 2)
                    {
                        teamCameraRect = dummyCamerasForThisTeam[2].camera.rect;
                        teamCameraRect.x = cameraSpaceRect.x;
                        teamCameraRect.y = cameraSpaceRect.y;
                        teamCameraRect.width = 0.5f * cameraSpaceRect.width;
                        teamCameraRect.height = 0.5f * cameraSpaceRect.height;
                        dummyCamerasForThisTeam[2].camera.rect = teamCameraRect;
                    }
                    else
                    {
                        teamCameraRect = dummyCamerasForThisTeam[2].camera.rect;
                        teamCameraRect.x = cameraSpaceRect.x;
                        teamCameraRect.y = cameraSpaceRect.y;
                        teamCameraRect.width = 1.0f * cameraSpaceRect.width;
                        teamCameraRect.height = 0.5f * cameraSpaceRect.height;
                        dummyCamerasForThisTeam[2].camera.rect = teamCameraRect;
                    }
                }
                else
                {
                    // Four or more players take the four quarters. A fifth player's dummy camera
                    // is not given a rect.
                    Rect teamCameraRect = dummyCamerasForThisTeam[0].camera.rect;
                    teamCameraRect.x = cameraSpaceRect.x;
                    teamCameraRect.y = cameraSpaceRect.y + 0.5f * cameraSpaceRect.height;
                    teamCameraRect.width = 0.5f * cameraSpaceRect.width;
                    teamCameraRect.height = 0.5f * cameraSpaceRect.height;
                    dummyCamerasForThisTeam[0].camera.rect = teamCameraRect;

                    teamCameraRect = dummyCamerasForThisTeam[1].camera.rect;
                    teamCameraRect.x = cameraSpaceRect.x + 0.5f * cameraSpaceRect.width;
                    teamCameraRect.y = cameraSpaceRect.y + 0.5f * cameraSpaceRect.height;
                    teamCameraRect.width = 0.5f * cameraSpaceRect.width;
                    teamCameraRect.height = 0.5f * cameraSpaceRect.height;
                    dummyCamerasForThisTeam[1].camera.rect = teamCameraRect;

                    teamCameraRect = dummyCamerasForThisTeam[2].camera.rect;
                    teamCameraRect.x = cameraSpaceRect.x;
                    teamCameraRect.y = cameraSpaceRect.y;
                    teamCameraRect.width = 0.5f * cameraSpaceRect.width;
                    teamCameraRect.height = 0.5f * cameraSpaceRect.height;
                    dummyCamerasForThisTeam[2].camera.rect = teamCameraRect;

                    teamCameraRect = dummyCamerasForThisTeam[3].camera.rect;
                    teamCameraRect.x = cameraSpaceRect.x + 0.5f * cameraSpaceRect.width;
                    teamCameraRect.y = cameraSpaceRect.y;
                    teamCameraRect.width = 0.5f * cameraSpaceRect.width;
                    teamCameraRect.height = 0.5f * cameraSpaceRect.height;
                    dummyCamerasForThisTeam[3].camera.rect = teamCameraRect;
                }
            }
        }
        else
        {
            // Normal mode uses the same screen layouts, keyed by the player count captured in
            // EnterLevel.
            if (playerCount == 1)
            {
                Rect firstCameraRect = playerCameras[0].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 1.0f;
                firstCameraRect.height = 1.0f;
                playerCameras[0].camera.rect = firstCameraRect;
            }
            else if (playerCount == 2)
            {
                Rect firstCameraRect = playerCameras[0].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 1.0f;
                playerCameras[0].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[1].camera.rect;
                firstCameraRect.x = 0.5f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 1.0f;
                playerCameras[1].camera.rect = firstCameraRect;
            }
            else if (playerCount == 3)
            {
                Rect firstCameraRect = playerCameras[0].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.5f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[0].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[1].camera.rect;
                firstCameraRect.x = 0.5f;
                firstCameraRect.y = 0.5f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[1].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[2].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[2].camera.rect = firstCameraRect;
            }
            else
            {
                Rect firstCameraRect = playerCameras[0].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.5f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[0].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[1].camera.rect;
                firstCameraRect.x = 0.5f;
                firstCameraRect.y = 0.5f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[1].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[2].camera.rect;
                firstCameraRect.x = 0.0f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[2].camera.rect = firstCameraRect;

                firstCameraRect = playerCameras[3].camera.rect;
                firstCameraRect.x = 0.5f;
                firstCameraRect.y = 0.0f;
                firstCameraRect.width = 0.5f;
                firstCameraRect.height = 0.5f;
                playerCameras[3].camera.rect = firstCameraRect;
            }
        }



		// Audio is given the real cameras, including in cooperative mode where they are hidden
		// until the ready phase ends.
		AudioController.instance.AssignCameras(new List<GameCamera>(playerCameras.Values));
        AudioController.instance.AdjsutVolumeForMultiplayer();

        percent = 0.85f;
        Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);
        yield return null;

        percent = 0.9f;
        Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);
        // The in-game UI is built from the first level's definition, and loading waits for it to
        // finish.
        yield return StartCoroutine(Singleton<MenuSystem>.instance.CreateInGameUI(playerLevels[0]));

        percent = 0.95f;
        Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);
        yield return null;

        // Create round controllers for each active player
        playerRoundControllers = new Dictionary<int, RoundController>();
        // Round controllers are made per team in cooperative mode and per player otherwise.
        // Because Lighting is the active scene, each new GameObject is created inside it.
        for (int i = 0; i < ((Singleton<MultiplayerController>.instance.isCooperativeMode) ? Singleton<MultiplayerController>.instance.teams.Count :  Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount()); i++)
        {
            GameObject roundControllerGO = new GameObject("Round Controller Player " + (i + 1));
            RoundController roundController = roundControllerGO.AddComponent<RoundController>();
            if(Singleton<MultiplayerController>.instance.isCooperativeMode)
            {
                // A cooperative controller has no single controller ID; the team index is passed
                // instead.
                roundController.InitializeCooperative(playerLevels[i], playerCameras[i], Singleton<MenuSystem>.instance.GetInGameUI(i), i);
            }
            else
            {
                // A normal controller is tied to the matching registered player's controller ID.
                roundController.Initialize(i, Singleton<MultiplayerController>.instance.registeredPlayers[i].playerControllerID, playerLevels[i], playerCameras[i], Singleton<MenuSystem>.instance.GetInGameUI(i));
            }
            playerRoundControllers.Add(i, roundController);

            // Each controller adds one percent after a 0.96 base. For example, four controllers
            // give 0.96, 0.97, 0.98 and 0.99, then the bar is set to 1.0.
            percent = 0.96f + (i * 0.01f);
            Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);
            yield return null;
        }

        percent = 1.0f;
        Singleton<MenuSystem>.instance.loadingScreenComponenet.SetLoadingBarProgress(percent);
        yield return null;

        // Shunt the continue button
        ScoreboardMenu scoreboard = Singleton<MenuSystem>.instance.GetScoreboard();
        // The scoreboard's Continue button ends the scoring pause after each round through
        // ContinueFromScoreboard, and this subscription is added on every load.
        scoreboard.ContinueButtonPressedDelegate += ContinueFromScoreboard;
        Singleton<MenuSystem>.instance.HideScoreboard();

        // The move-out animation is started but not waited on, and the loading screen object is
        // switched off right away.
        Singleton<MenuSystem>.instance.loadingScreenComponenet.MoveBitsOut();
        Singleton<MenuSystem>.instance.loadingScreenComponenet.gameObject.SetActive(false);
        yield return null;

        // Score lists are created last, after all slots exist, with one list per slot as in the
        // round controller loop.
        playerScores = new Dictionary<int, List<int>>();
        for (int i = 0; i < ((Singleton<MultiplayerController>.instance.isCooperativeMode) ? Singleton<MultiplayerController>.instance.teams.Count :  Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount()); i++)
        {
            List<int> scoreList = new List<int>(10);
            // Ten slots, one per round, matching the roundNumber of 10 at which
            // FinishEndRoundSequence ends the game.
            for (int j = 0; j < 10; j++)
            {
                scoreList.Add(0);
            }
            playerScores.Add(i, scoreList);
        }
        yield return null;

        // Entering StartGame runs StartGame_Enter.
        gameStateMachine.ChangeState(GameState.StartGame);
    }

    /// <summary>
    /// Runs the ready phase. It places each player's camera at a customization spot, applies hats,
    /// shows ready menus and waits for everyone to be ready. Then it applies the chosen
    /// customizations, removes the temporary objects and cameras, and starts the first round or
    /// practice selection.
    /// </summary>
    IEnumerator StartGame_Enter()
    {
        // Driving input stays off until the ready phase ends.
        Singleton<MenuSystem>.instance.driveInput = false;

        Singleton<MenuSystem>.instance.GetInGameUIBase().ToggleInGameUIs(false);

        // Holds the extra customization groups made for the second and later players of each team;
        // the list index is the player's position on the team minus one.
        Dictionary<int, List<LevelCustomizationGroup>> tempCoopCustomizers = new Dictionary<int, List<LevelCustomizationGroup>>();
        if(Singleton<MultiplayerController>.instance.isCooperativeMode)
        {
            //Set TeamControllerID per team
            //Set customization groups per team
            //If dummy camera, then it is the primary camera for the team, otherwise create a tempCoopCustomizer in the spot of the player
            for (int teamID = 0; teamID < Singleton<MultiplayerController>.instance.teams.Count; teamID++)
            {
                tempCoopCustomizers.Add(teamID, new List<LevelCustomizationGroup>());
                for (int i = 0; i < Singleton<MultiplayerController>.instance.teams[teamID].Count; i++)
                {
                    // Each player's dummy camera is looked up by player ID.
                    GameObject camGO = dummyCameras[Singleton<MultiplayerController>.instance.teams[teamID][i]].gameObject;
                    LevelCustomizationGroup cus = null;

                    // The first player on a team uses the level's own customization group. Later
                    // players get a copy placed at the level's additional positions, with index i
                    // - 1.
                    if (i == 0)
                    {
                        //For the first player on a team, just use the current team's main customization group
                        playerLevels[teamID].customizationGroup.gameObject.SetActive(true);

                        cus = playerLevels[teamID].customizationGroup;
                        // The team's controller ID is set to the controller of this player, both
                        // on the current setting and on every default setting. Each default
                        // setting is read, changed and stored back into the list.
                        cus.currentSetting.teamControllerID = Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamID][i]].playerControllerID;
                        for (int custIndex = 0; custIndex < cus.defaultSettings.Count; custIndex++)
                        {
                            DefaultPlayerCustomizationSetting set = cus.defaultSettings[custIndex];
                            set.teamControllerID = Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamID][i]].playerControllerID;
                            cus.defaultSettings[custIndex] = set;
                        }
                    }
                    else
                    {
                        //For other players on a team, instantiate a copy of the customization group and mark the current setting to be the controller ID for that player
                        GameObject insta = Instantiate(playerLevels[teamID].customizationGroup.gameObject, playerLevels[teamID].customizationGroupAdditionalPositions[i - 1].position, playerLevels[teamID].customizationGroupAdditionalPositions[i - 1].rotation);
                        // The copy gets this player's controller ID in the same way as the team's
                        // main group.
                        cus = insta.GetComponent<LevelCustomizationGroup>();

                        cus.currentSetting.teamControllerID = Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamID][i]].playerControllerID;
                        for (int custIndex = 0; custIndex < cus.defaultSettings.Count; custIndex++)
                        {
                            DefaultPlayerCustomizationSetting set = cus.defaultSettings[custIndex];
                            set.teamControllerID = Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamID][i]].playerControllerID;
                            cus.defaultSettings[custIndex] = set;
                        }

                        // Copies are recorded so the ready menus can be linked to them and so they
                        // can be destroyed once everyone is ready.
                        tempCoopCustomizers[teamID].Add(cus);
                    }

                    // The player's camera is placed at the group's camera mount.
                    camGO.transform.position = cus.cameraPosition.position;
                    camGO.transform.rotation = cus.cameraPosition.rotation;
                    Rect posRect = dummyCameras[Singleton<MultiplayerController>.instance.teams[teamID][i]].camera.rect;
                    // A viewport taller than it is wide is moved 3 units back along its forward
                    // axis.
                    if (posRect.height > posRect.width)
                    {
                        camGO.transform.position += -3.0f * camGO.transform.forward;
                    }

                    //if your team got the top score from the last level, you get a gold crown
                    if(Singleton<MultiplayerController>.instance.teams.Count > 1 && Singleton<MultiplayerController>.instance.lastWinningTeam == teamID)
                    {
                        // The default setting used is indexed by the player's position on the
                        // team; the winning team's copy gets a crown.
                        DefaultPlayerCustomizationSetting set = cus.defaultSettings[i];
                        set.hatID = HatID.crown;
                        cus.ApplyCustomizationSet(set);
                    }
                    else
                    {
                        cus.ApplyCustomizationSet(cus.defaultSettings[i]);
                    }
                }
            }
        }
        else
        {
            // In normal mode each player uses the real camera and the customization group of their
            // own level copy.
            for (int i = 0; i < Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount(); i++)
            {
                // Move camera
                playerLevels[i].customizationGroup.gameObject.SetActive(true);
                GameObject camGO = playerCameras[i].gameObject;
                LevelCustomizationGroup cus = playerLevels[i].customizationGroup;
                camGO.transform.position = cus.cameraPosition.position;
                camGO.transform.rotation = cus.cameraPosition.rotation;
                // With exactly two players, each viewport is a tall half, so the camera is moved 3
                // units back.
                if (Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() == 2)
                {
                    camGO.transform.position += -3.0f * camGO.transform.forward;
                }

                // Apply hats, or 'customization sets'
                if (Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() > 1 && Singleton<MultiplayerController>.instance.lastWinner != null && Singleton<MultiplayerController>.instance.lastWinner.playerName == Singleton<MultiplayerController>.instance.registeredPlayers[i].playerName)
                {
                    // The crown goes to the player whose name matches the last winner, and only
                    // when there is more than one player.
                    DefaultPlayerCustomizationSetting set = cus.defaultSettings[i];
                    set.hatID = HatID.crown;
                    cus.ApplyCustomizationSet(set);
                }
                else
                {
                    cus.ApplyCustomizationSet(cus.defaultSettings[i]);
                }
            }
        }
        


        // Level music comes from the first level's tracks.
        AudioController.instance.musicPlayer.SwitchToLevelMusic(playerLevels[0].levelTracks);
        yield return null;

        // Set up ready up phase stuff
        yield return StartCoroutine(Singleton<MenuSystem>.instance.GetInGameUIBase().CreateReadyUpMenus((Singleton<MultiplayerController>.instance.isCooperativeMode) ? dummyCameras : null));
        
        // After the ready menus have been created, they are linked one by one to the customization
        // groups below.
        yield return null;
        
        // Ready menus are indexed by team and then by position on the team, and are given the
        // player ID.
        if(Singleton<MultiplayerController>.instance.isCooperativeMode)
        {
            for (int teamID = 0; teamID < Singleton<MultiplayerController>.instance.teams.Count; teamID++)
            {
                for(int i = 0; i < Singleton<MultiplayerController>.instance.teams[teamID].Count; i++)
                {
                    LevelCustomizationGroup cus;

                    if (i == 0)
                    {
                        cus = playerLevels[teamID].customizationGroup;
                    } else
                    {
                        cus = tempCoopCustomizers[teamID][i - 1];
                    }
                    // For i of 1 or more, the temporary copy at i - 1 is used, matching the order
                    // in which the copies were added.
                    Singleton<MenuSystem>.instance.GetInGameUIBase().activeReadyMenus[teamID][i].Initialize(cus, Singleton<MultiplayerController>.instance.teams[teamID][i]);
                }
            }
        }
        else
        {
            for (int i = 0; i < Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount(); i++)
            {
                LevelCustomizationGroup cus = playerLevels[i].customizationGroup;
                // Normal mode uses one row of ready menus, indexed by player.
                Singleton<MenuSystem>.instance.GetInGameUIBase().activeReadyMenus[0][i].Initialize(cus, i);
            }
        }
        yield return null;

        // Tweak background controls
        Singleton<MenuSystem>.instance.HideBackground();

        // Blocks the game flow until the menu system reports that every player is ready.
        while (!Singleton<MenuSystem>.instance.ArePlayersReady())
        {
            yield return null;
        }

        // In cooperative mode, each team's settings are gathered into a list (the main group
        // first, then the copies in order) and applied to the level together.
        if (Singleton<MultiplayerController>.instance.isCooperativeMode)
        {
            for(int teamID = 0; teamID < Singleton<MultiplayerController>.instance.teams.Count; teamID++)
            {
                List<DefaultPlayerCustomizationSetting> sets = new List<DefaultPlayerCustomizationSetting>();
                sets.Add(playerLevels[teamID].customizationGroup.GetCurrentSetting());
                for (int i = 0; i < tempCoopCustomizers[teamID].Count; i++)
                {
                    sets.Add(tempCoopCustomizers[teamID][i].GetCurrentSetting());
                }
                yield return StartCoroutine(playerLevels[teamID].SetCoopCustomizations(sets));
            }
        } else
        {
            for (int i = 0; i < Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount(); i++)
            {
                // Each player's level applies that player's single chosen setting.
                yield return StartCoroutine(playerLevels[i].SetCustomizations(playerLevels[i].customizationGroup.GetCurrentSetting()));
            }
        }

        // The customization groups are hidden once the choices have been applied to the levels.
        for (int i = 0; i < ((Singleton<MultiplayerController>.instance.isCooperativeMode) ? Singleton<MultiplayerController>.instance.teams.Count : Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount()) ;i++)
        {
            playerLevels[i].customizationGroup.gameObject.SetActive(false);
        }

        //Destroy all the extra player CustomizationGroup gameobjects created for coop
        if (Singleton<MultiplayerController>.instance.isCooperativeMode)
        {
            // The temporary copies are no longer needed after their settings have been collected.
            for (int teamID = 0; teamID < tempCoopCustomizers.Count; teamID++)
            {
                for (int i = 0; i < tempCoopCustomizers[teamID].Count; i++)
                {
                    Destroy(tempCoopCustomizers[teamID][i].gameObject);
                }
            }
        }

        // Allow control of the car when ready
        Singleton<MenuSystem>.instance.GetInGameUIBase().ToggleReadyUIs(false);
        // Swaps the ready UI for the in-game UI and turns driving input back on.
        Singleton<MenuSystem>.instance.GetInGameUIBase().ToggleInGameUIs(true);
        Singleton<MenuSystem>.instance.driveInput = true;

        
        //cleanup coop setup of cameras
        if(Singleton<MultiplayerController>.instance.isCooperativeMode)
        {
            // Dummy cameras are destroyed and the real ones are switched back on for the rounds.
            // This assumes the dictionary keys run from 0 without gaps.
            for (int i = 0; i < dummyCameras.Keys.Count; i++)
            {
                Destroy(dummyCameras[i].gameObject);
            }
            dummyCameras.Clear();


            for (int i = 0; i < playerCameras.Keys.Count; i++)
            {
                playerCameras[i].gameObject.SetActive(true);
            }
        }

        // Practice mode goes to level selection instead of starting a round. Both moves use
        // Overwrite, so they do not wait for this coroutine to finish.
        if (isPracticeMode)
        {
            gameStateMachine.ChangeState(GameState.PracticeSelect, StateTransition.Overwrite);
        }
        else
        {
            gameStateMachine.ChangeState(GameState.StartRound, StateTransition.Overwrite);
        }
    }

    /// <summary>
    /// Starts a round on every controller, shows each slot's circle UI, and goes straight to
    /// InRound.
    /// </summary>
    void StartRound_Enter()
    {
        foreach (KeyValuePair<int, RoundController> pair in playerRoundControllers)
        {
            pair.Value.StartRound();
            Singleton<MenuSystem>.instance.GetInGameUI(pair.Key).ToggleCircle(true);
        }

        gameStateMachine.ChangeState(GameState.InRound, StateTransition.Overwrite);
    }

    /// <summary>
    /// Waits until every round controller reports InRound, but for at most 500 frames.
    /// </summary>
    IEnumerator InRound_Enter()
    {
        int loopCount = 0;
        // The 500-frame cap ends the wait even if some controller never reaches InRound.
        while (loopCount < 500)
        {
            bool breakable = true;
            foreach (KeyValuePair<int, RoundController> pair in playerRoundControllers)
            {
                if (pair.Value.GetCurrentRoundState() != RoundState.InRound)
                {
                    breakable = false;
                    break;
                }
            }

            if (breakable)
            {
                break;
            }

            yield return null;
            loopCount++;
        }
    }

    /// <summary>
    /// Checked every frame while the state is InRound. Once every controller reports EndRound, the
    /// game moves on to scoring.
    /// </summary>
    void InRound_Update()
    {
        bool isEveryPlayerDone = true;
        foreach (KeyValuePair<int, RoundController> pair in playerRoundControllers)
        {
            if (pair.Value.GetCurrentRoundState() != RoundState.EndRound)
            {
                isEveryPlayerDone = false;
                break;
            }
        }

        if (isEveryPlayerDone)
        {
            // This transition does not use Overwrite.
            gameStateMachine.ChangeState(GameState.EndRound);
        }
    }

    /// <summary>
    /// Scores the round that just ended, updates the scoreboard, and plays a timed show of the
    /// scores before showing the full scoreboard. The flow then waits for the Continue button.
    /// </summary>
    IEnumerator EndRound_Enter()
    {
        yield return null;
        if (playerRoundControllers != null)
        {
            // The round's score slot is controller 0's roundNumber minus one. For example,
            // roundNumber 3 writes into slot 2. Without a controller 0, slot 1 is used.
            int currentRound = playerRoundControllers.ContainsKey(0) ? playerRoundControllers[0].roundNumber - 1 : 1;
            Dictionary<int, int> playerTotals = new Dictionary<int, int>();
            for (int i = 0; i < ((Singleton<MultiplayerController>.instance.isCooperativeMode) ? Singleton<MultiplayerController>.instance.teams.Count :Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount()) ; i++)
            {
                // Slots without a round controller are skipped, so they get no score and no total.
                if (!playerRoundControllers.ContainsKey(i))
                {
                    continue;
                }
                    
                int roundScore = playerRoundControllers[i].GetRoundScore(currentRound);
                List<int> scores = playerScores[i];
                // Stores the round score into the slot's list and shows it on the scoreboard
                // before the total is added up.
                scores[currentRound] = roundScore;
                Singleton<MenuSystem>.instance.GetScoreboard().SetScore(i, currentRound, roundScore);
                Singleton<MenuSystem>.instance.GetInGameUI(i).ToggleCircle(false);
                int total = 0;
                // The total is the sum of all ten slots. Rounds not yet played are still zero, so
                // they add nothing.
                foreach (int score in scores)
                {
                    total += score;
                }
                Singleton<MenuSystem>.instance.GetScoreboard().UpdateTotal(i, total);
                playerTotals.Add(i, total);
            }

            // Hide and show important things and pause to stage scorekeeping
            yield return new WaitForSeconds(0.75f);
            // Music is ducked while the round scores are shown one slot at a time, 0.1 seconds
            // apart.
            AudioController.instance.ToggleMusicSFXDuck(true);
            for (int i = 0; i < ((Singleton<MultiplayerController>.instance.isCooperativeMode) ? Singleton<MultiplayerController>.instance.teams.Count :  Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount()) ; i++)
            {
                // This reads playerScores[i] directly, so it assumes every slot has a score list.
                yield return StartCoroutine(Singleton<MenuSystem>.instance.GetInGameUI(i).MoveScoreGodIn(playerScores[i][currentRound]));
                yield return new WaitForSeconds(0.1f);
            }

            // Waits 1.75 s with the music ducked, then 1.25 s after restoring it, before the score
            // displays leave.
            yield return new WaitForSeconds(1.75f);
            AudioController.instance.ToggleMusicSFXDuck(false);
            yield return new WaitForSeconds(1.25f);
            for (int i = 0; i < ((Singleton<MultiplayerController>.instance.isCooperativeMode) ? Singleton<MultiplayerController>.instance.teams.Count :  Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount()) ; i++)
            {
                // The move-out animations run at the same time and are not waited on.
                StartCoroutine(Singleton<MenuSystem>.instance.GetInGameUI(i).MoveScoreGodOut());
            }
            Singleton<MenuSystem>.instance.ShowScoreboard();
            yield return null;
            // Trophy markers are updated one frame after the scoreboard appears, using the totals
            // gathered above.
            Singleton<MenuSystem>.instance.GetScoreboard().UpdateForTrophy(playerTotals);
        }
    }

    /// <summary>
    /// Called by the scoreboard's Continue button. It hides the scoreboard and picks the next
    /// state.
    /// </summary>
    void ContinueFromScoreboard(ScoreboardMenu scoreboard)
    {
        Singleton<MenuSystem>.instance.HideScoreboard();
        StartCoroutine(FinishEndRoundSequence());
    }

    /// <summary>
    /// Cleans up each controller's finished round, then goes back to practice selection, ends the
    /// game after round 10, or starts the next round.
    /// </summary>
    IEnumerator FinishEndRoundSequence()
    {
        yield return null;
        foreach (KeyValuePair<int, RoundController> pair in playerRoundControllers)
        {
            // Each controller's current round is cleaned up before the next state begins.
            pair.Value.currentRound.CleanUpRound();
        }

        // Practice mode never reaches EndGame; it always goes back to level selection.
        if (isPracticeMode)
        {
            gameStateMachine.ChangeState(GameState.PracticeSelect, StateTransition.Overwrite);
        }
        else if (playerRoundControllers[0].roundNumber >= 10)
        {
            gameStateMachine.ChangeState(GameState.EndGame);
        }
        else
        {
            gameStateMachine.ChangeState(GameState.StartRound, StateTransition.Overwrite);
        }
    }

    /// <summary>
    /// Turns each slot's camera toward the level's monument for 9.5 s, then ranks the final totals,
    /// records high scores and stars, uploads the top score, shows the end-game menu and saves.
    /// </summary>
    IEnumerator EndGame_Enter()
    {
        // Stops new controllers from being added from now on, undoing the flag set in EnterLevel.
        ControllerInputManager.JOYSTICKS_ADD_CONTROLLER = false;

        // Do a little camera shuffle
        for (int i = 0; i < ((Singleton<MultiplayerController>.instance.isCooperativeMode) ? Singleton<MultiplayerController>.instance.teams.Count :  Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount()) ; i++)
        {
            // Every camera gets the end-game framing and fog values from its own level copy, with
            // a near clipping distance of 1.
            playerCameras[i].InitializeEndGameCamera(playerLevels[i].centerOfMonumentPosition, 
                                                     playerLevels[i].monumentCameraAngle, 
                                                     playerLevels[i].monumentCameraDistance, 
                                                     playerLevels[i].endGameMaxAngle, 
                                                     playerLevels[i].endGameTargetAngle);
            playerCameras[i].SetFogDistance(playerLevels[i].monumentFogDistance);
            playerCameras[i].SetClippingDistance(1.0f);
        }

        // The end-game camera move plays for 9.5 s before the menu appears.
        yield return new WaitForSeconds(9.5f);

        Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.endgame);

        // Add end game scores to the high scores
        List<EndGameMenu.FinalScorePairing> finalScoresList = new List<EndGameMenu.FinalScorePairing>();
        // The level's stars and the total stars are read before the new top score is recorded, and
        // these values are the ones passed to the menu.
        LevelInfo currentLevelInfo = Singleton<LevelModel>.instance.allLevelInfo[currentLevel];
        int levelStars = currentLevelInfo.earnedStars;
        int totalStars = Singleton<LevelModel>.instance.GetTotalEarnedStars();
        for (int playerOrTeamId = 0; playerOrTeamId < ((Singleton<MultiplayerController>.instance.isCooperativeMode) ? Singleton<MultiplayerController>.instance.teams.Count :  Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount()) ; playerOrTeamId++)
        {
            // The final score is the sum of all ten round slots for this player or team.
            int currentScore = 0;
            foreach (int score in playerScores[playerOrTeamId])
            {
                currentScore += score;
            }

            EndGameMenu.FinalScorePairing pairing;
            if (Singleton<MultiplayerController>.instance.isCooperativeMode)
            {
                // The team name is built from its players in reverse order. For players A, B and C
                // it goes "& A", then "B & A", then "C, B & A".
                string name = string.Empty;

                for (int i = 0; i < Singleton<MultiplayerController>.instance.teams[playerOrTeamId].Count; i++)
                {
                    if (i == 0)
                    {
                        // For a one-player team, the name is that player's name with "& " in
                        // front.
                        name = "& " + Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[playerOrTeamId][i]].playerName;
                    }
                    else if (i == 1)
                    {
                        name = Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[playerOrTeamId][i]].playerName + " " + name;
                    }
                    else
                    {
                        name = Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[playerOrTeamId][i]].playerName + ", " + name;
                    }
                }

                pairing = new EndGameMenu.FinalScorePairing(name, currentScore,playerOrTeamId);
            } else
            {
                // Entries for individual players carry a team ID of -1.
                pairing = new EndGameMenu.FinalScorePairing(Singleton<MultiplayerController>.instance.registeredPlayers[playerOrTeamId].playerName, currentScore, -1);
            }


            // Insertion keeps the list sorted from highest to lowest. A new entry goes before the
            // first score it equals or beats, so among ties the later slot comes first. For
            // example, 50, 70, 70 gives [70 (slot 2), 70 (slot 1), 50].
            bool inserted = false;
            for (int insertionRanking = 0; insertionRanking < finalScoresList.Count; insertionRanking++)
            {
                if (pairing.score >= finalScoresList[insertionRanking].score)
                {
                    finalScoresList.Insert(insertionRanking, pairing);
                    inserted = true;
                    break;
                }
            }

            if (!inserted)
            {
                finalScoresList.Add(pairing);
            }

            // Each entry is saved to the cooperative or normal high-score table under its name.
            if (Singleton<MultiplayerController>.instance.isCooperativeMode)
            {
                currentLevelInfo.AddCoopScore(pairing.name, pairing.score);
            }
            else
            {
                currentLevelInfo.AddScore(pairing.name, pairing.score);
            }
        }

        // Index 0 is the highest score, and it is used both for the level's stars and for the
        // upload. The list has one entry per player or team.
        currentLevelInfo.AddHighestScoreForStar(finalScoresList[0].score);
        Singleton<SteamModel>.instance.UploadScore(currentLevel, Singleton<MultiplayerController>.instance.isCooperativeMode,finalScoresList[0].score);

        // Fill in the info and show it
        EndGameMenu menu = (EndGameMenu)Singleton<MenuSystem>.instance.GetFullScreenMenu(FullScreenMenus.endgame);
        menu.Initialize(currentLevel, finalScoresList, levelStars, totalStars);
        yield return new WaitForSeconds(1.0f);

        // Waits a second after the menu is filled in before saving.
        Singleton<SaveModel>.instance.Save(true);
    }

    /// <summary>
    /// Opens the practice selection menu; SelectLevelForPractice later starts the chosen round.
    /// </summary>
    IEnumerator PracticeSelect_Enter()
    {
        Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.practiceSelect);
        yield return null;
    }

    /// <summary>
    /// Empty on purpose, so nothing runs each frame while the game waits for a selection.
    /// </summary>
    void PracticeSelect_Update()
    {
    }

    /// <summary>
    /// Called from the practice menu. It sets every controller's round number to the chosen value,
    /// then starts that round.
    /// </summary>
    public void SelectLevelForPractice(int level)
    {
        Singleton<MenuSystem>.instance.ClearAllMenus();
        foreach (RoundController rc in playerRoundControllers.Values)
        {
            // The same round number goes to every controller, so all slots play the same round.
            rc.roundNumber = level;
        }
        gameStateMachine.ChangeState(GameState.StartRound, StateTransition.Overwrite);
    }
}
