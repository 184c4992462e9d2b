using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// Player set-up as players do it from the main menu: versus and co-op with the keyboard and pads, mega co-op joining, names and
// teams, and the single player's name changed on level select.
public class SetupTests
{
    static MultiplayerController Players { get { return Singleton<MultiplayerController>.instance; } }

    static Dictionary<ControllerID, InputDevice> Pairs { get { return Singleton<ControllerInputManager>.instance.playerControllerPairs; } }

    static string[] Names { get { return Players.registeredPlayers.Values.Select(p => p.playerName).ToArray(); } }

    // The menu that has control now.
    static T Menu<T>() where T : Menu
    {
        // Null when no menu of that type has control.
        return Object.FindObjectsOfType<T>().FirstOrDefault(m => m.hasControl);
    }

    // Boots, moves down the main menu and presses its button (0 single player, 1 versus, 2 co-op, 3 mega co-op).
    static void StartAndPick(int mainMenuButton)
    {
        Boot.Start();
        for (int i = 0; i < mainMenuButton; i++)
            Boot.Press(KeyCode.DownArrow, 0.1f);
        Boot.Press(KeyCode.Return);
    }

    static void Type(string letters)
    {
        foreach (char c in letters)
            Boot.Press(c == '<' ? KeyCode.Backspace : (KeyCode)System.Enum.Parse(typeof(KeyCode), c.ToString()), 0.1f);
    }

    static InputDevice NewPad()
    {
        InputDevice pad = new InputDevice();
        InputManager.Devices.Add(pad);
        return pad;
    }

    static void Tap(InputControl button, float seconds = 0.1f)
    {
        // The button is down for exactly one frame. The run after it gives the menus time to
        // react.
        button.SetState(true);
        Host.Frame();
        button.SetState(false);
        Host.Run(seconds);
    }

    // On the versus / co-op set-up: Add, the keyboard (Return) or the pad (A) answers, the name is typed, then Return / A submits.
    static void AddPlayer(InputDevice pad, string name)
    {
        // The first Return presses Add; the second, if it comes from the keyboard, answers the
        // pop-up for it.
        Boot.Press(KeyCode.Return);
        if (pad == null)
            Boot.Press(KeyCode.Return);
        else
            Tap(pad.Action1, 0.5f);
        Type(name);
        if (pad == null)
            Boot.Press(KeyCode.Return);
        else
            Tap(pad.Action1, 0.5f);
    }

    // On the mega set-up: the pad joins with A, picks each letter with d-pad up from blank, A after each, A on the blank ends, A submits.
    static void JoinMega(InputDevice pad, string name)
    {
        Tap(pad.Action1);
        foreach (char letter in name)
        {
            // Counting from '@', the character just before 'A', gives the number of ups: 'A' needs
            // 1 and 'C' needs 3.
            for (char c = '@'; c < letter; c++)
                Tap(pad.DPadUp);
            Tap(pad.Action1);
        }
        Tap(pad.Action1);
        Tap(pad.Action1);
    }

    // Picks mega co-op, where this many pads join, named A, B, C...
    static List<InputDevice> JoinMegaPads(int count)
    {
        StartAndPick(3);
        List<InputDevice> pads = new List<InputDevice>();
        for (int i = 0; i < count; i++)
        {
            pads.Add(NewPad());
            // Names run A, B, C…, so with 13 pads the thirteenth is M.
            JoinMega(pads[i], ((char)('A' + i)).ToString());
        }
        return pads;
    }

    [Fact]
    public void VersusPlayersJoinByKeyboardAndPadWithTypedNamesAndAreRemoved()
    {
        StartAndPick(1);
        MultiplayerMenu menu = Menu<MultiplayerMenu>();
        Assert.Equal("Versus Set Up", menu.titleText.text);

        Boot.Press(KeyCode.Return);
        Assert.Equal("Player 1: press a button", Menu<AddPlayerPopUp>().titleText.text);
        Boot.Press(KeyCode.Return);
        Type("ALICE");
        Assert.Equal("ALICE", Menu<TextEntryPopUp>().enteredStringDisplay.text);
        Boot.Press(KeyCode.Return);
        // The keyboard registers as KB.
        Assert.Equal(ControllerID.KB, Players.registeredPlayers[0].playerControllerID);
        Assert.Equal("ALICE", menu.registeredPlayerList[0].text.text);
        Assert.Same(menu.keyboardIcon, menu.registeredPlayerList[0].image.sprite);
        Assert.Contains("Player added: ALICE (KB)", Debug.lines);

        // A pad joins and spells its name on the pop-up's letter keys: up to U, U, left to T, T, T, down to Del, Del, right to Done, Done.
        InputDevice pad = NewPad();
        Boot.Press(KeyCode.Return);
        Tap(pad.Action1, 0.5f);
        foreach (InputControl step in new[] { pad.DPadUp, pad.Action1, pad.DPadLeft, pad.Action1, pad.Action1, pad.DPadDown, pad.Action1, pad.DPadRight, pad.Action1 })
            Tap(step);
        Assert.Equal(new[] { "ALICE", "UT" }, Names);
        // The pad is the second player but the first pad, so it gets P1.
        Assert.Equal(ControllerID.P1, Players.registeredPlayers[1].playerControllerID);
        Assert.Same(menu.controller1Icon, menu.registeredPlayerList[1].image.sprite);
        // Two players are enough for versus.
        Assert.True(menu.startButton.interactable);

        // Back asks first; yes removes everyone and frees their controllers, back on the main menu.
        Boot.Press(KeyCode.Escape);
        Assert.Equal("Delete registered players and go back?", Menu<ConfirmationPopUp>().contentText.text);
        Boot.Press(KeyCode.Return);
        Assert.Empty(Players.registeredPlayers);
        Assert.Empty(Pairs);
        // The list row is hidden, not removed.
        Assert.False(menu.registeredPlayerList[0].gameObject.activeSelf);
        Assert.NotNull(Menu<MainMenu>());
    }

    [Fact]
    public void NameEntryIgnoresEmptyAndTakenNamesKeepsTwelveLettersAndCancelFreesTheController()
    {
        StartAndPick(1);
        Boot.Press(KeyCode.Return);
        // Return again makes the keyboard the one answering, so the name entry holds it.
        Boot.Press(KeyCode.Return);
        TextEntryPopUp entry = Menu<TextEntryPopUp>();
        Boot.Press(KeyCode.Escape);
        Assert.Empty(Pairs);
        Assert.NotNull(Menu<MultiplayerMenu>());

        // The keyboard backed out, so the pad that answers next is still P1.
        InputDevice pad = NewPad();
        Boot.Press(KeyCode.Return);
        Tap(pad.Action1, 0.5f);
        // A on an empty name doesn't submit; the same pop-up keeps control.
        Tap(pad.Action1);
        Assert.Same(entry, Menu<TextEntryPopUp>());
        // Fourteen letters typed, only the first twelve kept.
        Type("ABCDEFGHIJKLMN");
        Tap(pad.Action1, 0.5f);
        Assert.Equal(new[] { "ABCDEFGHIJKL" }, Names);
        Assert.Equal(ControllerID.P1, Players.registeredPlayers[0].playerControllerID);

        Boot.Press(KeyCode.Return);
        Boot.Press(KeyCode.Return);
        Type("ABCDEFGHIJKL");
        // A name already taken isn't accepted, so the pop-up stays open.
        Boot.Press(KeyCode.Return);
        Assert.Same(entry, Menu<TextEntryPopUp>());
        // Two backspaces and Z make ABCDEFGHIJZ, which is not taken.
        Type("<<Z");
        Boot.Press(KeyCode.Return);
        Assert.Equal(new[] { "ABCDEFGHIJKL", "ABCDEFGHIJZ" }, Names);
        Assert.False(entry.hasControl);
    }

    // A controller let go of before a later one frees its number for the next pad that answers.
    [Fact]
    public void ACancelledControllersNumberGoesToTheNextPad()
    {
        // The keyboard's name entry holds the menus, so no pad press below reaches them.
        StartAndPick(1);
        Boot.Press(KeyCode.Return);
        Boot.Press(KeyCode.Return);
        ControllerInputManager controllers = Singleton<ControllerInputManager>.instance;
        List<ControllerID> found = new List<ControllerID>();
        foreach (InputDevice pad in new[] { NewPad(), NewPad(), NewPad() })
        {
            // A is never released, so each new pad is still pressed when it is looked for.
            pad.Action1.SetState(true);
            Host.Frame();
            found.Add(controllers.LookForController());
            // P1 is freed after the second pad is found, so the third pad gets P1 again.
            if (found.Count == 2)
                controllers.CancelFoundController(ControllerID.P1);
        }
        Assert.Equal(new[] { ControllerID.P1, ControllerID.P2, ControllerID.P1 }, found);
    }

    [Fact]
    public void CoopStartsWithTwoToFourPlayersAsOneTeamAndComesBackFromLevelSelect()
    {
        StartAndPick(2);
        MultiplayerMenu menu = Menu<MultiplayerMenu>();
        Assert.Equal("Co-op Set Up", menu.titleText.text);
        AddPlayer(null, "KAY");
        // One player is not enough for co-op.
        Assert.False(menu.startButton.interactable);
        for (int i = 1; i < 4; i++)
            AddPlayer(NewPad(), "PAD" + (char)('A' + i));
        Assert.Equal(new[] { "KAY", "PADB", "PADC", "PADD" }, Names);
        // Add is disabled at four players, and focus moves to Start.
        Assert.False(menu.addButton.interactable);
        Assert.Same(menu.startButton.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);

        Boot.Press(KeyCode.Return, 1f);
        Assert.NotNull(Menu<LevelSelectMenu>());
        // Co-op makes a single team holding all four player indexes.
        Assert.Equal(new[] { 0, 1, 2, 3 }, Assert.Single(Players.teams).Value);
        // Name change is hidden on level select in co-op.
        Assert.False(Menu<LevelSelectMenu>().nameChangeGroup.activeSelf);
        Boot.Press(KeyCode.Escape, 1f);
        // Back returns to the same menu with all four players still registered.
        Assert.Same(menu, Menu<MultiplayerMenu>());
        Assert.Equal(4, Players.GetRegisteredPlayerCount());
    }

    [Fact]
    public void FourPadsJoinMegaCoopSpellTheirNamesAndAreSplitIntoTwoTeams()
    {
        StartAndPick(3);
        MegaMultiplayerMenu menu = Menu<MegaMultiplayerMenu>();
        Assert.True(Players.isCooperativeMode);
        Assert.Equal("Press 'A/Enter' to join", menu.listItems[0].generalText.text);

        List<InputDevice> pads = new List<InputDevice>();
        foreach (string name in new[] { "AB", "C", "D", "E" })
        {
            // Start stays off with three players and turns on with the fourth.
            Assert.False(menu.startButton.interactable);
            pads.Add(NewPad());
            JoinMega(pads.Last(), name);
        }
        Assert.Equal(new[] { "AB", "C", "D", "E" }, Names);
        // A two-letter name fills two letter slots.
        Assert.Equal("B", menu.listItems[0].nameDinkers[1].letter.text);
        Assert.True(menu.startButton.interactable);

        // Any joined player goes on; the team screen splits them over two teams, and the third moves to the second.
        Tap(pads[0].Action1, 0.5f);
        MegaTeamSetupMenu teams = Menu<MegaTeamSetupMenu>();
        // The team screen alternates players between the first two teams.
        Assert.Equal(new[] { 0, 1, 0, 1 }, Enumerable.Range(0, 4).Select(p => teams.playerTeams[p]));
        Tap(pads[2].DPadRight);
        // Moving right puts C after D and E's team-mates, so the second team reads C, D, E.
        Assert.Equal(new[] { "C", "D", "E" }, teams.teamGroups[1].icons.Take(3).Select(i => i.nameText.text));
        Tap(pads[0].Action1, 0.5f);
        Assert.Equal(new[] { 0 }, Players.teams[0]);
        Assert.Equal(new[] { 1, 2, 3 }, Players.teams[1]);
        Assert.Contains("Registered 2 teams", Debug.lines);
        Assert.NotNull(Menu<LevelSelectMenu>());
    }

    [Fact]
    public void MegaCoopBackStepsOutOneLevelAtATime()
    {
        StartAndPick(3);
        MegaMultiplayerMenu menu = Menu<MegaMultiplayerMenu>();

        // The keyboard joins with Return and picks letters with the arrows; alone it can't go on.
        Boot.Press(KeyCode.Return);
        Boot.Press(KeyCode.UpArrow, 0.1f);
        Boot.Press(KeyCode.DownArrow, 0.1f);
        Boot.Press(KeyCode.DownArrow, 0.1f);
        Boot.Press(KeyCode.Space, 0.1f);
        Boot.Press(KeyCode.Space, 0.1f);
        Boot.Press(KeyCode.Space, 0.1f);
        Assert.Equal(new[] { "Z" }, Names);
        // A lone player's Return doesn't go on; the same menu keeps control.
        Boot.Press(KeyCode.Return);
        Assert.Same(menu, Menu<MegaMultiplayerMenu>());

        // Back takes an added player back to their name, where a new one replaces the old; back again while naming leaves.
        Boot.Press(KeyCode.Escape);
        Assert.True(menu.listItems[0].enteringName);
        // One down from blank gives Y, which replaces Z.
        Boot.Press(KeyCode.DownArrow, 0.1f);
        Boot.Press(KeyCode.Space, 0.1f);
        Boot.Press(KeyCode.Space, 0.1f);
        Boot.Press(KeyCode.Space, 0.1f);
        Assert.Equal(new[] { "Y" }, Names);
        Boot.Press(KeyCode.Escape);
        // The first Escape leaves naming; the second removes the player and frees the keyboard.
        Boot.Press(KeyCode.Escape);
        Assert.Empty(Names);
        Assert.Empty(Pairs);

        // With a pad joined, a keyboard that hasn't joined asks before leaving; with nobody, back leaves at once.
        JoinMega(NewPad(), "P");
        Boot.Press(KeyCode.Escape);
        // Confirming leaves co-op mode and returns to the main menu with nobody registered.
        Boot.Press(KeyCode.Return, 1f);
        Assert.Empty(Names);
        Assert.False(Players.isCooperativeMode);
        Assert.NotNull(Menu<MainMenu>());
        Boot.Press(KeyCode.Return);
        Boot.Press(KeyCode.Escape, 1f);
        Assert.NotNull(Menu<MainMenu>());
    }

    [Fact]
    public void ATeamTakesFourAndThePlayerMovesOnToTheNextWithRoomAndBackKeepsThePlayers()
    {
        List<InputDevice> pads = JoinMegaPads(6);
        Tap(pads[0].Action1, 0.5f);
        MegaTeamSetupMenu teams = Menu<MegaTeamSetupMenu>();
        // Six players are split three and three over the first two teams.
        Assert.Equal(new[] { 3, 3, 0, 0 }, Enumerable.Range(0, 4).Select(teams.GetTeamCount));

        // A second team with room for one leaves the rest to the first and then the next groups with room.
        teams.teamGroups[1].fullCount = 1;
        teams.Initialize();
        Assert.Equal(new[] { 4, 1, 1, 0 }, Enumerable.Range(0, 4).Select(teams.GetTeamCount));
        Assert.True(teams.CanContinue());
        // Room is restored before moving players, so the split below starts from three and three
        // again.
        teams.teamGroups[1].fullCount = 4;
        teams.Initialize();

        Tap(pads[1].DPadLeft);
        Tap(pads[3].DPadLeft);
        // Pad 1 fills the first team to four. Pads 3 and 5 find it full, and both go on to the
        // fourth team.
        Tap(pads[5].DPadLeft);
        Assert.Equal(new[] { 4, 0, 0, 2 }, Enumerable.Range(0, 4).Select(teams.GetTeamCount));
        Assert.Equal(3, teams.playerTeams[5]);

        // Back: the set-up shows everyone as added, and any of them goes on again.
        Boot.Press(KeyCode.Escape, 1f);
        MegaMultiplayerMenu menu = Menu<MegaMultiplayerMenu>();
        // The players are kept, each shown added with their letters.
        Assert.True(menu.listItems[5].added);
        Assert.Equal("F", menu.listItems[5].nameDinkers[0].letter.text);
        // Any joined pad's A goes on, returning to the same team screen.
        Tap(pads[4].Action1, 0.5f);
        Assert.Same(teams, Menu<MegaTeamSetupMenu>());
    }

    [Fact]
    public void APlayerPastTheTwelfthWhoLeavesIsRemoved()
    {
        List<InputDevice> pads = JoinMegaPads(13);
        Assert.Equal(13, Names.Length);
        Tap(pads[12].Action2);
        // Two presses of B remove the thirteenth player; the first twelve stay.
        Tap(pads[12].Action2);
        Assert.Equal(12, Names.Length);
        Assert.DoesNotContain("M", Names);
    }

    [Fact]
    public void ASinglePlayerNameTypedOnLevelSelectIsThereAfterANewStart()
    {
        string saveFolder = Boot.NewSaveFolder();
        Boot.Start(saveFolder);
        // Return picks single player, whose name starts as PLAYER.
        Boot.Press(KeyCode.Return, 1f);
        LevelSelectMenu levelSelect = Menu<LevelSelectMenu>();
        Assert.Equal("PLAYER", levelSelect.nameText.text);
        Boot.Press(KeyCode.DownArrow, 0.1f);
        Boot.Press(KeyCode.RightArrow, 0.1f);
        // Down, right and Return reach the name-change entry.
        Boot.Press(KeyCode.Return);
        // The backspace drops X, leaving ZOE.
        Type("ZOEX<");
        Boot.Press(KeyCode.Return);
        Assert.Equal("ZOE", levelSelect.nameText.text);

        // Booting on the same folder shows that the name was saved.
        Boot.Start(saveFolder);
        Assert.Equal("ZOE", Players.singlePlayerName);
    }
}
