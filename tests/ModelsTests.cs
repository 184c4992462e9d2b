/*
 * Each test boots the game and changes models through their singletons. It then saves with
 * SaveModel.Save(true) and boots again from the same folder to check what the load restores.
 * Singletons are fetched again after each start. Debug.lines collects the log, so the load
 * messages can be matched: system sections cover options and user sections cover the player
 * profile. Other tests walk the unlock chain of levels by stars, or destroy a singleton to see
 * lookups return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// The models as the boot scene runs them: saved options, profile and progress come back at the next start; levels open by stars.
public class ModelsTests
{
    [Fact]
    public void SavedOptionsNameAndProgressComeBackAtTheNextStart()
    {
        // This folder is shared by both starts, so the second one reads the file the first one
        // saved.
        string saveFolder = Boot.NewSaveFolder();
        Boot.Start(saveFolder);
        OptionsModel options = Singleton<OptionsModel>.instance;
        options.SetMasterVolume(0.3f);
        options.SetMusicVolume(0.25f);
        options.keyBindings[OptionsModel.BoundKeys.Left_Group_Move_Up] = KeyCode.I;
        options.SetQualityPreset("Simple");
        Singleton<MultiplayerController>.instance.singlePlayerName = "ZED";
        LevelInfo stonehenge = Singleton<LevelModel>.instance.allLevelInfo[LevelNames.Stonehenge];
        stonehenge.AddScore("ZED", 750);
        stonehenge.AddCoopScore("ZED & AMY", 420);
        stonehenge.AddHighestScoreForStar(750);
        // The test's changes go to the file only through this explicit save.
        Singleton<SaveModel>.instance.Save(true);

        // Clearing the log leaves only the second start's messages for the checks below.
        Debug.lines.Clear();
        Boot.Start(saveFolder);

        // The reference is fetched again instead of reusing the one from before the restart.
        options = Singleton<OptionsModel>.instance;
        Assert.Equal(0.3f, options.masterVolume);
        Assert.Equal(0.25f, options.musicVolume);
        Assert.Equal("Simple", options.currentQuality);
        Assert.Equal(KeyCode.I, options.keyBindings[OptionsModel.BoundKeys.Left_Group_Move_Up]);
        // A binding that was never changed still reads its default Space after the load, next to
        // the changed one.
        Assert.Equal(KeyCode.Space, options.keyBindings[OptionsModel.BoundKeys.Lock_In_or_Confirm]);
        float musicDecibels;
        AudioMixer mixer = AudioController.instance.audioGroups[0].mixerGroup.audioMixer;
        Assert.True(mixer.GetFloat("MusicVolume", out musicDecibels));
        // The music volume reaches the mixer in decibels. 0.25 becomes 20 · log10(0.25), about
        // −12.04 dB, and the check is to three decimal places.
        Assert.Equal(20f * Mathf.Log10(0.25f), musicDecibels, 3);
        Assert.Equal("ZED", Singleton<MultiplayerController>.instance.singlePlayerName);
        stonehenge = Singleton<LevelModel>.instance.allLevelInfo[LevelNames.Stonehenge];
        // The best score of 750 sits between the two-star and three-star boundaries that
        // LevelInfoTests checks, so two stars are loaded.
        Assert.Equal(2, stonehenge.earnedStars);
        Assert.Equal(new LevelHighScore("ZED", 750), Assert.Single(stonehenge.highScores));
        Assert.Equal(420, Assert.Single(stonehenge.coopHighScores).score);
        // Each score list comes back with only what was added to it. The mutator list was never
        // touched, so it stays empty.
        Assert.Empty(stonehenge.mutatorHighScores);
        Assert.Contains(Debug.lines, line => line.Contains("Loaded system OptionsModel") && line.Contains("masterVolume=0.3"));
        Assert.Contains(Debug.lines, line => line.Contains("Loaded user MultiplayerController") && line.Contains("singlePlayerName=ZED"));
    }

    [Fact]
    public void AFirstStartHasDefaultsAndEmptyScoreLists()
    {
        // No folder is given, so this start has no save and every model keeps its defaults.
        Boot.Start();
        Assert.Equal(0.7f, Singleton<OptionsModel>.instance.masterVolume);
        Assert.Equal("PLAYER", Singleton<MultiplayerController>.instance.singlePlayerName);
        foreach (LevelInfo info in Singleton<LevelModel>.instance.allLevelInfo.Values)
        {
            Assert.Equal(0, info.earnedStars);
            Assert.Empty(info.coopMutatorHighScores);
        }
        // The ordered list holds one entry for each LevelNames value.
        Assert.Equal(Enum.GetValues(typeof(LevelNames)).Length, Singleton<LevelModel>.instance.GetOrderedLevelList().Count);

        // A save cut short by an interrupted write, or without its user part, starts with the defaults too.
        foreach (string damaged in new[] { "{\"system\": {\"OptionsModel\": {\"values\": {", "{\"system\": {}}" })
        {
            // Each damaged file gets its own new folder, so neither case can read the other's
            // save.
            string saveFolder = Boot.NewSaveFolder();
            File.WriteAllText(Path.Combine(saveFolder, "SaveData.json"), damaged);
            Boot.Start(saveFolder);
            Assert.Equal(0.7f, Singleton<OptionsModel>.instance.masterVolume);
            Assert.Equal("PLAYER", Singleton<MultiplayerController>.instance.singlePlayerName);
        }
    }

    // A singleton destroyed while the boot scene lives is not handed out again; the end game shows its scores without it.
    [Fact]
    public void ADestroyedSingletonIsLookedUpAgain()
    {
        Boot.Start();
        UnityEngine.Object.Destroy(Singleton<MultiplayerController>.instance);
        // Unity carries out Destroy at the end of a frame, so one frame must run before the lookup
        // can return null.
        Host.Frame();
        Assert.Null(Singleton<MultiplayerController>.instance);

        MenuSystem menus = Singleton<MenuSystem>.instance;
        menus.SwitchToMenu(FullScreenMenus.endgame);
        EndGameMenu endGame = (EndGameMenu)menus.GetFullScreenMenu(FullScreenMenus.endgame);
        // The end game runs without the destroyed controller. The top score name then reads "...".
        endGame.Initialize(LevelNames.Stonehenge, new List<EndGameMenu.FinalScorePairing> { new EndGameMenu.FinalScorePairing("ZED", 900, -1) }, 0, 0);
        Host.Run(1f);
        Assert.Equal("...", endGame.topScoreNameText.text);
    }

    [Fact]
    public void ALevelOpensOnceTheLevelBeforeHasTheStarsItNeeds()
    {
        Boot.Start();
        LevelModel levels = Singleton<LevelModel>.instance;
        List<LevelNames> order = levels.GetOrderedLevelList();
        Assert.False(levels.allLevelInfo[order[0]].LevelLocked());
        for (int i = 1; i < order.Count; i++)
        {
            LevelInfo previous = levels.allLevelInfo[order[i - 1]];
            LevelInfo level = levels.allLevelInfo[order[i]];
            Assert.Equal(previous.levelName, level.previousLevelName);
            Assert.True(level.LevelLocked());

            // The star count before the change is kept so GetUnlockedLevels can compare it with
            // the count after.
            int before = previous.earnedStars;
            // The score is picked to meet exactly the stars this level needs. One point less must
            // leave the level locked, and the exact score must open it.
            int score = level.starsToUnlock == 1 ? LevelInfo.ONE_STAR_SCORE : level.starsToUnlock == 2 ? LevelInfo.TWO_STAR_SCORE : LevelInfo.THREE_STAR_SCORE;
            previous.AddHighestScoreForStar(score - 1);
            Assert.True(level.LevelLocked());
            previous.AddHighestScoreForStar(score);

            Assert.False(level.LevelLocked());
            // Crossing the threshold opens exactly one level: the next one in order.
            Assert.Equal(new List<LevelNames> { level.levelName }, levels.GetUnlockedLevels(previous.levelName, before, previous.earnedStars));
        }
        Assert.False(levels.IsAlienMaskUnlocked());
        foreach (LevelInfo info in levels.allLevelInfo.Values)
        {
            // The alien mask opens only when every level has three stars. One short level in the
            // loop above keeps it locked.
            info.AddHighestScoreForStar(LevelInfo.THREE_STAR_SCORE);
        }
        Assert.True(levels.IsAlienMaskUnlocked());
    }
}
