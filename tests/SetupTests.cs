using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// Player set-up as players do it from the main menu: versus / co-op with the keyboard and pads, mega co-op joining and teams,
// and the single player's name from level select.
public class SetupTests
{
    static MultiplayerController Players { get { return Singleton<MultiplayerController>.instance; } }

    static T Menu<T>() where T : Menu
    {
        return Object.FindObjectsOfType<T>().FirstOrDefault(m => m.hasControl);
    }

    static void Type(string letters)
    {
        foreach (char c in letters)
            Boot.Press((KeyCode)System.Enum.Parse(typeof(KeyCode), c.ToString()), 0.1f);
    }

    static InputDevice NewPad()
    {
        InputDevice pad = new InputDevice();
        InputManager.Devices.Add(pad);
        return pad;
    }

    static void Tap(InputControl button, float seconds = 0.5f)
    {
        button.SetState(true);
        Host.Frame();
        button.SetState(false);
        Host.Run(seconds);
    }

    [Fact]
    public void VersusPlayersJoinByKeyboardAndPadWithTypedNamesAndAreRemoved()
    {
        Boot.Start();
        Boot.Press(KeyCode.DownArrow);
        Boot.Press(KeyCode.Return);
        MultiplayerMenu menu = Menu<MultiplayerMenu>();
        Assert.Equal("Versus Set Up", menu.titleText.text);

        Boot.Press(KeyCode.Return);
        Assert.NotNull(Menu<AddPlayerPopUp>());
        Boot.Press(KeyCode.Return);
        Type("ALICE");
        Boot.Press(KeyCode.Return);

        Assert.Equal("ALICE", Players.registeredPlayers[0].playerName);
        Assert.Equal(ControllerID.KB, Players.registeredPlayers[0].playerControllerID);
        Assert.Equal("ALICE", menu.registeredPlayerList[0].text.text);
        Assert.Same(menu.keyboardIcon, menu.registeredPlayerList[0].image.sprite);

        // A pad joins and spells its name on the pop-up's letter keys: U, T, T, Del, Done.
        InputDevice pad = NewPad();
        Boot.Press(KeyCode.Return);
        Tap(pad.Action1);
        foreach (InputControl step in new[] { pad.DPadUp, pad.Action1, pad.DPadLeft, pad.Action1, pad.Action1, pad.DPadDown, pad.Action1, pad.DPadRight, pad.Action1 })
            Tap(step, 0.1f);
        Assert.Equal("UT", Players.registeredPlayers[1].playerName);
        Assert.Equal(ControllerID.P1, Players.registeredPlayers[1].playerControllerID);
        Assert.Same(menu.controller1Icon, menu.registeredPlayerList[1].image.sprite);
        Assert.True(menu.startButton.interactable);

        // Back asks first; yes removes everyone and returns to the main menu.
        Boot.Press(KeyCode.Escape);
        Assert.NotNull(Menu<ConfirmationPopUp>());
        Boot.Press(KeyCode.Return);
        Assert.Empty(Players.registeredPlayers);
        Assert.Empty(Singleton<ControllerInputManager>.instance.playerControllerPairs);
        Assert.NotNull(Menu<MainMenu>());
    }

    [Fact]
    public void FourPadsJoinMegaCoopSpellTheirNamesAndAreSplitIntoTwoTeams()
    {
        Boot.Start();
        for (int i = 0; i < 3; i++)
            Boot.Press(KeyCode.DownArrow, 0.1f);
        Boot.Press(KeyCode.Return);
        MegaMultiplayerMenu menu = Menu<MegaMultiplayerMenu>();
        Assert.True(Players.isCooperativeMode);

        List<InputDevice> pads = new List<InputDevice>();
        foreach (string name in new[] { "AB", "C", "D", "E" })
        {
            InputDevice pad = NewPad();
            pads.Add(pad);
            Tap(pad.Action1, 0.1f);
            foreach (char letter in name)
            {
                for (char c = '@'; c < letter; c++)
                    Tap(pad.DPadUp, 0.1f);
                Tap(pad.Action1, 0.1f);
            }
            Tap(pad.Action1, 0.1f);
            Assert.False(menu.startButton.interactable);
            Tap(pad.Action1, 0.1f);
        }
        Assert.Equal(new[] { "AB", "C", "D", "E" }, Players.registeredPlayers.Values.Select(p => p.playerName));
        Assert.True(menu.startButton.interactable);

        // Any joined player goes on; the team screen splits them over two teams, and the third moves to the second.
        Tap(pads[0].Action1);
        MegaTeamSetupMenu teams = Menu<MegaTeamSetupMenu>();
        Assert.Equal(new[] { 0, 1, 0, 1 }, Enumerable.Range(0, 4).Select(p => teams.playerTeams[p]));
        Tap(pads[2].DPadRight);
        Assert.Equal(3, teams.GetTeamCount(1));
        Tap(pads[0].Action1);
        Assert.Equal(new[] { 0 }, Players.teams[0]);
        Assert.Equal(new[] { 1, 2, 3 }, Players.teams[1]);
    }

    [Fact]
    public void ASinglePlayerNameTypedOnLevelSelectIsThereAfterANewStart()
    {
        string saveFolder = Boot.NewSaveFolder();
        Boot.Start(saveFolder);
        Boot.Press(KeyCode.Return, 1f);
        LevelSelectMenu levelSelect = Menu<LevelSelectMenu>();
        Assert.Equal("PLAYER", levelSelect.nameText.text);
        Boot.Press(KeyCode.DownArrow, 0.1f);
        Boot.Press(KeyCode.RightArrow, 0.1f);
        Boot.Press(KeyCode.Return);
        Type("ZOEX");
        Boot.Press(KeyCode.Backspace, 0.1f);
        Boot.Press(KeyCode.Return);
        Assert.Equal("ZOE", levelSelect.nameText.text);

        Boot.Start(saveFolder);
        Assert.Equal("ZOE", Players.singlePlayerName);
    }
}
