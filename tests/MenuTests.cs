using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Moving between the menus and quitting from the main menu, with the keys as a player does.
public class MenuTests
{
    static Menu Shown(FullScreenMenus menu)
    {
        return Singleton<MenuSystem>.instance.GetFullScreenMenu(menu);
    }

    static void OpenOptions()
    {
        // Four downs from the first button land on Options.
        for (int i = 0; i < 4; i++)
            Boot.Press(KeyCode.DownArrow);
        Boot.Press(KeyCode.Return);
    }

    static void AssertMainMenuHasControl()
    {
        Menu main = Shown(FullScreenMenus.main);
        Assert.True(main.hasControl);
        // Regaining control also selects the main menu's first button.
        Assert.Equal(main.menuButtons[0].gameObject, EventSystem.current.currentSelectedGameObject);
    }

    // Back returns along the history; the same menu chosen again comes back as the same screen, forward in the history.
    [Fact]
    public void AMenuOpensGoesBackAndOpensAgain()
    {
        Boot.Start();
        AssertMainMenuHasControl();

        OpenOptions();
        Menu options = Shown(FullScreenMenus.options);
        Assert.True(options.hasControl);
        Assert.False(Shown(FullScreenMenus.main).gameObject.activeSelf);

        Boot.Press(KeyCode.Escape);
        AssertMainMenuHasControl();
        Assert.False(options.gameObject.activeSelf);

        OpenOptions();
        // The same instance comes back, not a new screen.
        Assert.Same(options, Shown(FullScreenMenus.options));
        Assert.True(options.hasControl);
        Boot.Press(KeyCode.Escape);
        AssertMainMenuHasControl();

        // A menu that has no view yet opens as an empty screen, and back leaves it.
        Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.keyBindings);
        Host.Run(0.5f);
        Assert.True(Shown(FullScreenMenus.keyBindings).hasControl);
        Boot.Press(KeyCode.Escape);
        AssertMainMenuHasControl();
    }

    // Escape on the main menu asks to quit: back on the question cancels it, yes saves and ends the loop.
    [Fact]
    public void EscapeAsksToQuitAndYesSavesAndEnds()
    {
        string saveFolder = Boot.NewSaveFolder();
        Boot.Start(saveFolder);
        Boot.Press(KeyCode.Escape);
        Assert.Contains("Confirmation: Quit Game? (Quit / Cancel)", Debug.lines);
        Assert.False(Shown(FullScreenMenus.main).hasControl);
        // Kept so the test can check that a second Escape brings back this same question.
        ConfirmationPopUp question = Object.FindObjectOfType<ConfirmationPopUp>();

        Boot.Press(KeyCode.Escape);
        // Escape on the question cancels it: no quit is requested and the main menu has control
        // again.
        Assert.False(Host.quitRequested);
        AssertMainMenuHasControl();

        // The question is kept from the first time and asked again.
        Boot.Press(KeyCode.Escape);
        Assert.True(question.hasControl);
        // Cleared so the quit line is the first one after Return, ahead of the save lines.
        Debug.lines.Clear();
        Boot.Press(KeyCode.Return);
        Assert.True(Host.quitRequested);
        Assert.Equal("Quit game!", Debug.lines[0]);
        Assert.Contains(Debug.lines, line => line.StartsWith("Saved system OptionsModel"));
        Assert.Contains(Debug.lines, line => line.StartsWith("Saved user MultiplayerController"));
        // The save is written to SaveData.json in the test's own folder.
        Assert.True(File.Exists(Path.Combine(saveFolder, "SaveData.json")));
    }
}
