/*
 * These tests play levels through small helpers. Pad pairs a new InControl device with a new
 * player. Enter starts a level and waits until the ready-up menus are shown. Hold presses the
 * lock-in on the keyboard or on pads for a while. PlayRound waits for every RoundController to be
 * in a round, places each piece, locks in, and continues from the scoreboard. Controllers are
 * always sorted by name, so offsets[i] and Rows() line up with the same player in every round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Playing a level on the objects its scene holds (LevelScene): ready-up, rounds ended by lock-in or timer, scoring, scoreboard,
// end game, practice, pause and exit.
public class PlayTests
{
    /// <summary>
    /// These properties are looked up on each use, so they follow the singletons made by the latest
    /// Boot.Start.
    /// </summary>
    static GameController Game { get { return Singleton<GameController>.instance; } }

    static MenuSystem Menus { get { return Singleton<MenuSystem>.instance; } }

    static MultiplayerController Players { get { return Singleton<MultiplayerController>.instance; } }

    // A pad paired to a new player, as player set-up leaves it.
    static InputDevice Pad(ControllerID id, string name)
    {
        // The device must be in InControl's list and also paired under the ControllerID for the
        // game to read it as that player's input.
        InputDevice pad = new InputDevice();
        InputManager.Devices.Add(pad);
        Singleton<ControllerInputManager>.instance.playerControllerPairs.Add(id, pad);
        Players.AddPlayer(name, id);
        return pad;
    }

    // Enters the level as level detail's buttons do and runs until the ready-up menus wait for the players.
    static void Enter(LevelNames level, bool practice = false)
    {
        Game.EnterLevel(level, practice);
        // RunUntil gives false when its wait runs out, so the assert fails the test instead of
        // letting it go on with a level that never started.
        Assert.True(Host.RunUntil(() => Game.GetPresentState() == GameState.StartGame && !Menus.activeBackground.gameObject.activeSelf));
    }

    // The lock-in (or a pad's A) held for a moment: ready-up's ready button, or a round's lock-in once held for a second.
    static void Hold(float seconds, params InputDevice[] pads)
    {
        // The keyboard's Space is held only when no pad is given. With pads, only their A buttons
        // are held.
        if (pads.Length == 0)
            Input.Hold(KeyCode.Space);
        foreach (InputDevice pad in pads)
            pad.Action1.SetState(true);
        Host.Run(seconds);
        // Space is released even when it was not held, which leaves the keyboard clean either way.
        Input.Release(KeyCode.Space);
        foreach (InputDevice pad in pads)
            pad.Action1.SetState(false);
        // One more frame runs so the release is seen before the caller checks anything.
        Host.Frame();
    }

    static RoundController[] Controllers()
    {
        // Sorting by name keeps index i on the same controller from one call to the next.
        return Object.FindObjectsOfType<RoundController>().OrderBy(c => c.name).ToArray();
    }

    static bool AllIn(RoundState state)
    {
        // The length check is needed because All is true for an empty array. Without it, a scene
        // with no controllers would count as being in any state.
        return Controllers().Length > 0 && Controllers().All(c => c.GetCurrentRoundState() == state);
    }

    // Plays the next round: each player's piece placed by its offset from the target, locked in, then continue on the scoreboard.
    static void PlayRound(Vector3[] offsets, params InputDevice[] pads)
    {
        Assert.True(Host.RunUntil(() => AllIn(RoundState.InRound)));
        RoundController[] controllers = Controllers();
        for (int i = 0; i < controllers.Length; i++)
            Boot.Place(controllers[i].currentRound, offsets[i]);
        // The hold lasts 1.2 s, longer than the one-second lock-in.
        Hold(1.2f, pads);
        Assert.True(Host.RunUntil(() => Menus.ScoreboardActive()));
        // After the scoreboard appears, a short run comes before Return so the Continue press is
        // accepted.
        Host.Run(1.5f);
        Boot.Press(KeyCode.Return);
    }

    static ScoreboardRow[] Rows()
    {
        // Inactive rows are included, so hidden rows are counted too.
        return Menus.GetScoreboard().GetComponentsInChildren<ScoreboardRow>(true);
    }

    [Fact]
    public void ASinglePlayerGameGoesFromReadyUpThroughTenRoundsToTheEndGameAndIsSaved()
    {
        string saveFolder = Boot.NewSaveFolder();
        Boot.Start(saveFolder);
        Players.singlePlayerName = "ZED";
        Enter(LevelNames.Stonehenge);
        Assert.Equal("ZED", Menus.GetInGameUIBase().activeReadyMenus[0][0].playerNameText.text);
        Boot.Press(KeyCode.Space);
        Assert.Equal("Ready!", Menus.GetInGameUIBase().activeReadyMenus[0][0].readyButtonText.text);
        for (int round = 0; round < 10; round++)
        {
            PlayRound(new[] { Vector3.zero });
            // A piece placed on target scores 100 each round. After ten rounds the total reads
            // 1000.
            Assert.Equal("100", Rows()[0].scoreCards[round].text.text);
        }
        Assert.Equal("1000", Rows()[0].totalText.text.text);

        // The end game can take a while to show after the last round, so the wait is longer than
        // the default.
        Assert.True(Host.RunUntil(() => Menus.GetFullScreenMenu(FullScreenMenus.endgame) != null, 15f));
        EndGameMenu endGame = (EndGameMenu)Menus.GetFullScreenMenu(FullScreenMenus.endgame);
        Host.Run(2f);
        // A score of 1000 earns three stars, and the log records that the next level, Bayon, is
        // now open.
        Assert.Equal("1000", endGame.highScoreText.text);
        Assert.Equal("ZED", endGame.scoreListParent.GetComponentInChildren<EndGameScoreListItem>().nameText.text);
        Assert.True(endGame.starFG3.activeSelf);
        Assert.Contains("Unlocked level: Bayon", Debug.lines);

        // Booting again from the save folder shows that the game's end saved the score and the
        // stars.
        Boot.Start(saveFolder);
        LevelInfo info = Singleton<LevelModel>.instance.allLevelInfo[LevelNames.Stonehenge];
        Assert.Equal(new LevelHighScore("ZED", 1000), Assert.Single(info.highScores));
        Assert.Equal(3, info.earnedStars);
    }

    [Fact]
    public void EachRoundKindScoresItsPieceByDistanceAndTurnAgainstItsTarget()
    {
        Boot.Start();
        // Per kind: on target, 1 m off, 20 m off, on target turned 90°, turned 180°. Stonehenge's lintel is alike every half turn,
        // Bayon's and the Great Wall's pieces every quarter turn, the Colosseum's only once a turn.
        var expected = new Dictionary<LevelNames, float[]>
        {
            { LevelNames.Stonehenge, new[] { 100f, 84.25f, 0f, 85.83f, 100f } },
            { LevelNames.Bayon, new[] { 100f, 84.25f, 0f, 100f, 100f } },
            { LevelNames.Colosseum, new[] { 100f, 84.25f, 0f, 92.92f, 85.42f } },
            { LevelNames.GreatWall, new[] { 100f, 84.25f, 0f, 100f, 100f } },
        };
        foreach (var kind in expected)
        {
            // Each content scene is loaded on top of the boot scene, and its first round is scored
            // without playing it.
            SceneManager.LoadScene(kind.Key + "Content", LoadSceneMode.Additive);
            RoundInstance round = Object.FindObjectsOfType<LevelDefinition>().Last().roundInstances[0];
            // Each placing is an offset from the target and a turn in degrees. For example,
            // (Vector3.right, 0f) puts the piece 1 m off, which scores 84.25 for every kind.
            var placings = new[] { (Vector3.zero, 0f), (Vector3.right, 0f), (20f * Vector3.forward, 0f), (Vector3.zero, 90f), (Vector3.zero, 180f) };
            for (int i = 0; i < placings.Length; i++)
            {
                Boot.Place(round, placings[i].Item1, placings[i].Item2);
                // The scores are compared rounded to one decimal place.
                Assert.Equal(kind.Value[i], round.ScoreRound(), 1);
            }
        }
    }

    [Fact]
    public void ARoundEndsWhenItsTimerRunsOutOrItsPieceTouchesDown()
    {
        Boot.Start();
        Enter(LevelNames.Stonehenge);
        // Round 0 is cut to 3 s, so it must still be running after 2 s and must end within the
        // next 1.1 s.
        Object.FindObjectOfType<LevelDefinition>().roundInstances[0].roundTime = 3f;
        Boot.Press(KeyCode.Space);
        Assert.True(Host.RunUntil(() => AllIn(RoundState.InRound)));
        Host.Run(2f);
        Assert.True(AllIn(RoundState.InRound));
        Assert.True(Host.RunUntil(() => AllIn(RoundState.EndRound), 1.1f));
        // The timer reads "0.0" when the round is ended by time.
        Assert.Equal("0.0", Menus.GetInGameUI(0).timerText.text);
        // The piece lay where it started, 8 m from its target: a little for the distance, nothing for the turn.
        Assert.True(Host.RunUntil(() => Menus.ScoreboardActive()));
        Assert.Equal("16", Rows()[0].scoreCards[0].text.text);

        Host.Run(1f);
        Boot.Press(KeyCode.Return);
        Assert.True(Host.RunUntil(() => AllIn(RoundState.InRound)));
        Pushed piece = Controllers()[0].currentRound.activePushedObject;
        // The piece's contact is simulated by sending OnCollisionEnter with a new object tagged
        // "Post".
        piece.freezeOnContact = true;
        piece.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = new GameObject("Post") { tag = "Post" } });
        Host.Frames(2);
        // Two frames after the touch, the round has ended without a lock-in.
        Assert.True(AllIn(RoundState.EndRound));
    }

    [Fact]
    public void VersusTotalsAreRankedTheLeaderHoldsTheTrophyAndTheWinnerWearsTheCrownOnRetry()
    {
        Boot.Start();
        InputDevice amy = Pad(ControllerID.P1, "AMY");
        InputDevice bob = Pad(ControllerID.P2, "BOB");
        Enter(LevelNames.Stonehenge);
        // A short hold by both pads readies both players.
        Hold(0.1f, amy, bob);
        // In round one, AMY is 1 m off and BOB is on target. BOB leads, so the trophy is on his
        // row, the second one.
        PlayRound(new[] { Vector3.right, Vector3.zero }, amy, bob);
        Assert.False(Rows()[0].trophyImage.activeSelf);
        Assert.True(Rows()[1].trophyImage.activeSelf);
        for (int round = 1; round < 10; round++)
            PlayRound(new[] { Vector3.zero, 3f * Vector3.right }, amy, bob);
        Assert.True(Rows()[0].trophyImage.activeSelf);
        Assert.False(Rows()[1].trophyImage.activeSelf);

        Assert.True(Host.RunUntil(() => Menus.GetFullScreenMenu(FullScreenMenus.endgame) != null, 15f));
        EndGameMenu endGame = (EndGameMenu)Menus.GetFullScreenMenu(FullScreenMenus.endgame);
        Host.Run(1f);
        string[] ranked = endGame.scoreListParent.GetComponentsInChildren<EndGameScoreListItem>().Select(i => i.nameText.text + " " + i.scoreText.text).ToArray();
        Assert.Equal(new[] { "AMY 985", "BOB 685" }, ranked);
        // The level's high scores list both players, best first.
        Assert.Equal(new[] { "AMY", "BOB" }, Singleton<LevelModel>.instance.allLevelInfo[LevelNames.Stonehenge].highScores.Select(s => s.name));
        Assert.Equal("AMY", Players.lastWinner.playerName);

        // Continue becomes usable only after the end game's display has run, so the wait is up to
        // 20 s.
        Assert.True(Host.RunUntil(() => endGame.ContinueButton.interactable, 20f));
        Boot.Press(KeyCode.DownArrow);
        Boot.Press(KeyCode.Return);
        Assert.NotNull(Menus.GetFullScreenMenu(FullScreenMenus.exitGame));
        // Return on the exit screen's first button plays the level again with the same players.
        Boot.Press(KeyCode.Return);
        Assert.True(Host.RunUntil(() => Game.GetPresentState() == GameState.StartGame && !Menus.activeBackground.gameObject.activeSelf));
        // The hat groups are sorted from left to right. The previous winner, AMY, comes back
        // wearing the crown and BOB wears no hat.
        HatID[] hats = Object.FindObjectsOfType<LevelCustomizationGroup>().OrderBy(g => g.transform.root.position.x).Select(g => g.currentSetting.hatID).ToArray();
        Assert.Equal(new[] { HatID.crown, HatID.NullHat }, hats);
    }

    [Fact]
    public void ACoopTeamPoolsItsLockInHolds()
    {
        Boot.Start();
        InputDevice amy = Pad(ControllerID.P1, "AMY");
        InputDevice bob = Pad(ControllerID.P2, "BOB");
        // Co-op mode is set before the default team is made, so both players join one team.
        Players.SetCooperativeMode(true);
        Players.CheckAndCreateDefaultTeam();
        Enter(LevelNames.Stonehenge);
        Hold(0.1f, amy, bob);
        Assert.True(Host.RunUntil(() => AllIn(RoundState.InRound)));
        // One of two holding fills the circle at 1.25 / 2 speed: a second and a bit isn't enough alone.
        Hold(1.2f, amy);
        Assert.True(AllIn(RoundState.InRound));
        // With both holding, the shared circle fills and the round ends.
        Hold(0.9f, amy, bob);
        Assert.True(AllIn(RoundState.EndRound));
        Assert.True(Host.RunUntil(() => Menus.ScoreboardActive()));
        // The team shows as one scoreboard row, named after both players.
        Assert.Equal("BOB & AMY", Rows().Single().playerName.text.text);

        // The next round runs out of time with nobody holding: its pushers stay locked.
        Object.FindObjectOfType<LevelDefinition>().roundInstances[1].roundTime = 1f;
        Host.Run(1f);
        Boot.Press(KeyCode.Return);
        Assert.True(Host.RunUntil(() => AllIn(RoundState.InRound)));
        Assert.True(Host.RunUntil(() => AllIn(RoundState.EndRound), 1.5f));
        // After a timeout, every input component of the round is disabled.
        Assert.All(Controllers()[0].currentRound.inputComponents, input => Assert.False(input.enabled));
    }

    [Fact]
    public void PracticePlaysThePickedRoundAndComesBackToRoundSelect()
    {
        Boot.Start();
        Enter(LevelNames.Stonehenge, practice: true);
        // In practice, readying up leads to round select instead of round one.
        Boot.Press(KeyCode.Space);
        Assert.True(Host.RunUntil(() => Menus.GetFullScreenMenu(FullScreenMenus.practiceSelect) != null));
        Host.Run(1f);
        // Two presses of Right move to the third round, at index 2.
        Boot.Press(KeyCode.RightArrow);
        Boot.Press(KeyCode.RightArrow);
        Boot.Press(KeyCode.Return);
        PlayRound(new[] { Vector3.zero });
        // The practice round's score goes into the card for its own round (index 2). The round
        // counter counts from 1, so it reads 3.
        Assert.Equal("100", Rows()[0].scoreCards[2].text.text);
        Assert.Equal(3, Controllers()[0].roundNumber);

        Assert.True(Host.RunUntil(() => Menus.GetFullScreenMenu(FullScreenMenus.practiceSelect) != null));
        Host.Run(1f);
        PracticeSelectMenu practice = (PracticeSelectMenu)Menus.GetFullScreenMenu(FullScreenMenus.practiceSelect);
        // The menu remembers the picked round, so focus returns to that item.
        Assert.Equal(2, Menus.lastPracticeLevel);
        Assert.Same(practice.scrollListItems[2].selectButton.gameObject, Menus.activeEventSystem.currentSelectedGameObject);
        Boot.Press(KeyCode.Escape);
        // Leaving round select opens the exit screen, whose retry button offers the same level
        // again.
        Assert.Equal("Play Stonehenge", ((ExitGameMenu)Menus.GetFullScreenMenu(FullScreenMenus.exitGame)).retryButtonText.text);
    }

    [Fact]
    public void PauseStopsTimeUntilResumedAndItsExitLeavesForTheMainMenu()
    {
        Boot.Start();
        // This pad is never paired to a player. Its Command button is still enough to pause.
        InputDevice pad = new InputDevice();
        InputManager.Devices.Add(pad);
        Enter(LevelNames.Stonehenge);
        Boot.Press(KeyCode.Space);
        Assert.True(Host.RunUntil(() => AllIn(RoundState.InRound)));
        Text timer = Menus.GetInGameUI(0).timerText;

        Boot.Press(KeyCode.Escape);
        // Pausing sets timeScale to 0. The timer text stays the same over two seconds of running,
        // and only changes again after resume.
        Assert.Equal(0f, Time.timeScale);
        Assert.NotNull(Menus.GetFullScreenMenu(FullScreenMenus.pauseMenu));
        string stopped = timer.text;
        Host.Run(2f);
        Assert.Equal(stopped, timer.text);
        Boot.Press(KeyCode.Escape);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(Menus.GetFullScreenMenu(FullScreenMenus.pauseMenu));
        Host.Run(1f);
        Assert.NotEqual(stopped, timer.text);

        pad.Command.SetState(true);
        Host.Frame();
        // A Command press that lasts a single frame is enough to pause.
        pad.Command.SetState(false);
        Host.Run(0.5f);
        Assert.Equal(0f, Time.timeScale);
        // Three downs from the pause menu's first button reach its exit.
        Boot.Press(KeyCode.DownArrow);
        Boot.Press(KeyCode.DownArrow);
        Boot.Press(KeyCode.DownArrow);
        Boot.Press(KeyCode.Return);
        Assert.True(Host.RunUntil(() => Menus.GetFullScreenMenu(FullScreenMenus.main) != null));
        // Exiting to the main menu restores timeScale, unloads the level, clears the players and
        // removes every scoreboard row.
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(Object.FindObjectOfType<LevelDefinition>());
        Assert.Equal(0, Players.GetRegisteredPlayerCount());
        Assert.Empty(Menus.mainCanvas.GetComponentsInChildren<ScoreboardRow>(true));
    }

    [Fact]
    public void ReadyUpStepsOnlyUnlockedHatsAndNewStarsAddTheHatsTheyUnlock()
    {
        Boot.Start();
        Enter(LevelNames.Stonehenge);
        LevelCustomizationGroup group = Object.FindObjectOfType<LevelCustomizationGroup>();
        // Cycle presses Right until the hat comes back to NullHat. It records every hat shown, so
        // it gives one full lap of the hats offered.
        Func<List<HatID>> cycle = () =>
        {
            var seen = new List<HatID>();
            do
            {
                Boot.Press(KeyCode.RightArrow, 0.1f);
                seen.Add(group.currentSetting.hatID);
            }
            while (group.currentSetting.hatID != HatID.NullHat);
            return seen;
        };
        // The first Up moves to the colour row, where Right changes the team colour. The second Up
        // reaches the hat row.
        Boot.Press(KeyCode.UpArrow, 0.1f);
        Boot.Press(KeyCode.RightArrow, 0.1f);
        Assert.Equal(TeamColor.Orange, group.currentSetting.teamColor);
        Boot.Press(KeyCode.UpArrow, 0.1f);
        List<HatID> before = cycle();
        List<HatID> open = Singleton<HatModel>.instance.allHatInfo.Values.Where(h => h.IsUnlocked()).Select(h => h.hatID).ToList();
        // The lap starts after the first unlocked hat, which is already worn. It steps through the
        // other unlocked hats in order and ends on NullHat, and it never offers the locked skull.
        Assert.Equal(open.Skip(1).Append(HatID.NullHat), before);
        Assert.DoesNotContain(HatID.skull, before);

        LevelModel levels = Singleton<LevelModel>.instance;
        levels.allLevelInfo[LevelNames.Stonehenge].AddHighestScoreForStar(LevelInfo.TWO_STAR_SCORE);
        // Going from 0 to 2 stars on Stonehenge unlocks three hats.
        List<HatID> unlocked = Singleton<HatModel>.instance.GetNewHats(levels.GetUnlockedLevels(LevelNames.Stonehenge, 0, 2), LevelNames.Stonehenge, 0, 2);
        Assert.Equal(new[] { HatID.royalHat, HatID.skull, HatID.headbandGolden }, unlocked.OrderBy(h => (int)h));
        // A second lap shows exactly these three hats beyond those of the first lap.
        Assert.Equal(unlocked.OrderBy(h => (int)h), cycle().Except(before).OrderBy(h => (int)h));
    }
}
