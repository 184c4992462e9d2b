using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using Xunit;

// Steam identity and leaderboards, and the music, as the game runs them.
public class AudioSteamTests
{
    // Boot.Start with a Steam client signed in as the given persona (Host.Reset forgets Steam, so it is said after it).
    static void StartWithSteam(string persona, string saveFolder)
    {
        Host.Reset();
        Host.rethrowExceptions = true;
        // Set before the scene is built, so the saves and PlayerPrefs read during boot come from
        // this folder.
        Application.persistentDataPath = saveFolder;
        SteamManager.Initialized = true;
        SteamFriends.PersonaName = persona;
        BootScene.Build();
        // Two seconds of game time let the boot finish and the main menu take control, as
        // Boot.Start does.
        Host.Run(2f);
    }

    [Fact]
    public void ThePersonaNameBecomesThePlayersNameUntilTheAccountChanges()
    {
        string saveFolder = Boot.NewSaveFolder();
        StartWithSteam("Ann Marie Delacroix", saveFolder);
        MultiplayerController players = Singleton<MultiplayerController>.instance;
        // The persona is upper-cased, its spaces are dropped and it is cut to twelve characters:
        // "Ann Marie Delacroix" gives "ANNMARIEDELACROIX", and its first twelve letters are
        // "ANNMARIEDELA".
        Assert.Equal("ANNMARIEDELA", players.singlePlayerName);

        players.singlePlayerName = "ZED";
        // The hand-set name is saved, so the restart below on the same folder and the same account
        // keeps "ZED" rather than the persona.
        Singleton<SaveModel>.instance.Save(true);
        StartWithSteam("Ann Marie Delacroix", saveFolder);
        Assert.Equal("ZED", Singleton<MultiplayerController>.instance.singlePlayerName);

        // A different persona on the same folder replaces the saved name: "bob" becomes "BOB".
        StartWithSteam("bob", saveFolder);
        Assert.Equal("BOB", Singleton<MultiplayerController>.instance.singlePlayerName);
    }

    [Fact]
    public void TheEndGamesUploadThenFetchHandsTheFriendsTopScoresToTheEndGameMenu()
    {
        StartWithSteam("Zed", Boot.NewSaveFolder());
        // Two friends go on the single-player board and one on the cooperative board, so a
        // single-player fetch should see only the first two.
        SteamUserStats.SetLeaderboardEntry("StonehengeSinglePlayer", SteamFriends.AddFriend("Amy Pond"), 950);
        SteamUserStats.SetLeaderboardEntry("StonehengeSinglePlayer", SteamFriends.AddFriend("Bob"), 700);
        SteamUserStats.SetLeaderboardEntry("StonehengeCooperative", SteamFriends.AddFriend("Cat"), 990);

        // As GameController's end game does: the winner's score goes up, then the end-game menu shows the scores.
        Singleton<SteamModel>.instance.UploadScore(LevelNames.Stonehenge, false, 900);
        Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.endgame);
        EndGameMenu menu = (EndGameMenu)Singleton<MenuSystem>.instance.GetFullScreenMenu(FullScreenMenus.endgame);
        menu.Initialize(LevelNames.Stonehenge, new List<EndGameMenu.FinalScorePairing> { new EndGameMenu.FinalScorePairing("ZED", 900, -1) }, 0, 0);
        // Initializing the menu starts the leaderboard fetch, and one second lets its callback
        // arrive.
        Host.Run(1f);

        Assert.Equal(900, SteamUserStats.GetLeaderboardEntry("StonehengeSinglePlayer", SteamUser.GetSteamID()));
        // Three entries: Amy Pond at 950, Bob at 700 and the player's own 900, because Cat is only
        // on the cooperative board.
        Assert.Contains(Debug.lines, line => line.Contains("received callback for  Stonehenge is coop: False, with 3 entries."));
        menu.ToggleFriendsTabs();
        // The friends tab shows the best score, Amy Pond's 950 above the player's 900, with her
        // name upper-cased and without its space.
        Assert.Equal("AMYPOND", menu.topScoreNameText.text);
        Assert.Equal(ScaryWizardTome.GetScoreFromInt(950), menu.topScoreScoreText.text);

        Singleton<SteamModel>.instance.UploadScore(LevelNames.Stonehenge, false, 800);
        Host.Run(0.5f);
        // The lower 800 does not replace the kept 900, so the board holds each player's best.
        Assert.Equal(900, SteamUserStats.GetLeaderboardEntry("StonehengeSinglePlayer", SteamUser.GetSteamID()));
    }

    [Fact]
    public void TheMusicCrossfadesFromMenuToLevelTracksDucksForTheScoresAndComesBackAfterTheSteamOverlayPaused()
    {
        StartWithSteam("Zed", Boot.NewSaveFolder());
        GameController game = Singleton<GameController>.instance;
        MusicPlayer music = AudioController.instance.musicPlayer;
        Assert.True(music.menuMusicPlayer.isPlaying);
        Assert.Contains(music.menuMusicPlayer.clip, music.menuTracks);
        Assert.False(music.levelMusicPlayer.isPlaying);

        game.EnterLevel(LevelNames.Stonehenge);
        Assert.True(Host.RunUntil(() => music.levelMusicPlayer.volume > 0.3f));
        // While the crossfade runs, the two players' volumes add up to one.
        Assert.Equal(1f, music.levelMusicPlayer.volume + music.menuMusicPlayer.volume, 3);
        // Back to the menu and into the level again before the fade ends: the level's music is the one that stays.
        music.SwitchToMenuMusic();
        Host.Run(0.2f);
        music.SwitchToLevelMusic(Object.FindObjectOfType<LevelDefinition>().levelTracks);
        Host.Run(1f);
        AudioClip levelTrack = Object.FindObjectOfType<LevelDefinition>().levelTracks[0];
        Assert.Same(levelTrack, music.levelMusicPlayer.clip);
        Assert.True(music.levelMusicPlayer.isPlaying && music.levelMusicPlayer.loop);
        Assert.False(music.menuMusicPlayer.isPlaying);

        // Ready up, lock the first round in: the score reveal ducks the music by 12 dB, then lets it back.
        Assert.True(Host.RunUntil(() => Singleton<MenuSystem>.instance.GetInGameUIBase() != null && Singleton<MenuSystem>.instance.GetInGameUIBase().activeReadyMenus.Count > 0));
        Host.Run(0.5f);
        Boot.Press(KeyCode.Space);
        Assert.True(Host.RunUntil(() => game.GetPresentState() == GameState.InRound && !Object.FindObjectOfType<LevelDefinition>().roundInstances[0].startingRound));
        // The music level is the mixer's exposed MusicVolume parameter, in decibels.
        UnityEngine.Audio.AudioMixer mixer = AudioController.instance.audioGroups[0].mixerGroup.audioMixer;
        float level, ducked = 0f;
        mixer.GetFloat("MusicVolume", out level);
        Input.Hold(KeyCode.Space);
        Host.Run(1.2f);
        Input.Release(KeyCode.Space);
        Assert.True(Host.RunUntil(() => mixer.GetFloat("MusicVolume", out ducked) && ducked < level - 1f));
        // The duck is exactly 12 dB: a level of 0 would read -12 while the scores are revealed.
        Assert.Equal(level - 12f, ducked, 3);
        Assert.True(Host.RunUntil(() => Singleton<MenuSystem>.instance.ScoreboardActive()));
        mixer.GetFloat("MusicVolume", out ducked);
        // By the time the scoreboard is up, the volume is back where it started.
        Assert.Equal(level, ducked, 3);

        // The Steam overlay opening pauses the game; leave for the main menu: the menu playlist fades back in from its first track.
        SteamAPI.PostCallback(new GameOverlayActivated_t { m_bActive = 1 });
        Host.Frame();
        // A time scale of zero is the pause that the overlay callback causes.
        Assert.Equal(0f, Time.timeScale);
        Assert.NotNull(Object.FindObjectOfType<PauseMenu>());
        Object.FindObjectOfType<ExitGameMenu>().MainMenuButtonPressed();
        Host.Run(0.4f);
        // 0.4 s after leaving, the menu player is already back on the first menu track, even
        // though it played another track earlier.
        Assert.Same(music.menuTracks[0], music.menuMusicPlayer.clip);
        Host.Run(1f);
        Assert.True(music.menuMusicPlayer.isPlaying);
        // Once the fade ends, the menu player is at full volume and the level player is silent and
        // stopped.
        Assert.Equal(1f, music.menuMusicPlayer.volume);
        Assert.False(music.levelMusicPlayer.isPlaying);
        Assert.Equal(0f, music.levelMusicPlayer.volume);
    }
}
