/*
 * Each test boots, opens a screen from the main menu by counting down-arrow presses, and drives it
 * with keys. It checks the screen's texts against engine state: QualitySettings, Screen,
 * AudioListener and PlayerPrefs. Volume changes take effect at once. Quality and resolution stay
 * pending until Apply, as the apply button's text shows. Going back out logs the options save, and
 * a second boot from the same folder shows what the save restored.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The options and credits screens, opened from the main menu and driven with the keys as a player would.
public class OptionsTests
{
    /// <summary>
    /// The keys are pressed one after another in the order given.
    /// </summary>
    static void Keys(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
            Boot.Press(key);
    }

    // From the main menu's first button: down to Options (4) or Credits (5), and choose it.
    static void Open(int downs)
    {
        for (int i = 0; i < downs; i++)
            Boot.Press(KeyCode.DownArrow);
        Boot.Press(KeyCode.Return);
    }

    static T Opened<T>(FullScreenMenus menu) where T : FullScreenMenu
    {
        // This is a plain cast. A screen that is not shown gives null, and a screen of another
        // type throws.
        return (T)Singleton<MenuSystem>.instance.GetFullScreenMenu(menu);
    }

    [Fact]
    public void ChangedOptionsAreSavedOnGoingBackAndRestoredAtTheNextStart()
    {
        string saveFolder = Boot.NewSaveFolder();
        Boot.Start(saveFolder);
        Open(4);
        OptionsMenu options = Opened<OptionsMenu>(FullScreenMenus.options);
        Assert.True(options.hasControl);
        // The default master volume of 0.7 is shown as " 70", with a leading space.
        Assert.Equal(" 70", options.masterVolumeSliderPairText.text);

        Keys(KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.RightArrow, // master 0.6, music 0.8
            KeyCode.DownArrow, KeyCode.RightArrow,                                        // resolution 2560 x 1440
            KeyCode.DownArrow, KeyCode.Return,                                            // full screen off
            KeyCode.DownArrow, KeyCode.RightArrow);                                       // quality Best
        Assert.Equal(" 60", options.masterVolumeSliderPairText.text);
        Assert.Equal("2560 x 1440", options.resolutionButtonText.text);
        Assert.Equal("Best", options.qualityButtonText.text);
        Assert.Equal("Apply Settings", options.applyButtonText.text);
        // Quality is still at level 1 while Best is only pending. The master volume already reads
        // 0.6, because volume applies without Apply.
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(0.6f, AudioListener.volume, 4);

        Keys(KeyCode.DownArrow, KeyCode.Return);
        // After Apply, the button's text and colour show nothing is pending. Quality, width and
        // window mode now hold the chosen values.
        Assert.Equal("Current Settings Applied", options.applyButtonText.text);
        Assert.Equal(options.applyButtonNormalGreen, options.applyButton.colors.normalColor);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Equal(2560, Screen.width);
        Assert.False(Screen.fullScreen);

        Debug.lines.Clear();
        // Leaving the options screen writes the options save. Its log line lists the chosen music
        // volume and quality.
        Boot.Press(KeyCode.Escape);
        Assert.Contains(Debug.lines, line => line.StartsWith("Saved system OptionsModel:") && line.Contains("musicVolume=0.8") && line.Contains("currentQuality=Best"));
        Assert.True(Opened<MainMenu>(FullScreenMenus.main).hasControl);

        // Booting again applies the saved values before any menu is opened: listener volume,
        // quality level, screen height and window mode.
        Boot.Start(saveFolder);
        Assert.Equal(0.6f, AudioListener.volume, 4);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Equal(1440, Screen.height);
        Assert.False(Screen.fullScreen);
        Open(4);
        // The screen is fetched again after the new boot. Its controls show the loaded values.
        options = Opened<OptionsMenu>(FullScreenMenus.options);
        Assert.Equal(0.8f, options.musicVolumeSlider.value, 4);
        Assert.Equal("2560 x 1440", options.resolutionButtonText.text);
        Assert.Equal("Best", options.qualityButtonText.text);
        Assert.False(options.fullscreenCheckMark.activeSelf);

        // The display lists each size at two refresh rates: back one step is the next size down.
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow);
        Assert.Equal("1920 x 1080", options.resolutionButtonText.text);
    }

    // Stepping back to the current preset leaves nothing pending; apply then sets nothing.
    [Fact]
    public void ApplyWithNothingPendingChangesNothing()
    {
        Boot.Start();
        Open(4);
        OptionsMenu options = Opened<OptionsMenu>(FullScreenMenus.options);
        // Five downs reach the quality row, and one right marks a new preset as pending.
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.RightArrow);
        Assert.Equal("Apply Settings", options.applyButtonText.text);
        // Left returns to the preset in use, so nothing is pending. Down then focuses the apply
        // button.
        Keys(KeyCode.LeftArrow, KeyCode.DownArrow);
        Assert.Equal("Current Settings Applied", options.applyButtonText.text);

        // A change left without applying is dropped: the screen opened again has nothing pending.
        Keys(KeyCode.UpArrow, KeyCode.RightArrow, KeyCode.Escape);
        // The options object is the same one opened before the restart of the screen, so its text
        // reflects the reopened state.
        Open(4);
        Assert.Equal("Current Settings Applied", options.applyButtonText.text);
        // Six downs from the top reach the apply button.
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);

        Debug.lines.Clear();
        // Apply runs and logs "Apply". With nothing pending, it sets no quality, leaves the screen
        // at 1920 full screen, and writes no resolution key to PlayerPrefs.
        Boot.Press(KeyCode.Return);
        Assert.Contains("Apply", Debug.lines);
        Assert.DoesNotContain(Debug.lines, line => line.StartsWith("Quality set to"));
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(1920, Screen.width);
        Assert.True(Screen.fullScreen);
        Assert.False(PlayerPrefs.HasKey("Screenmanager Resolution Width"));
    }

    [Fact]
    public void CreditsScrollAndGoBack()
    {
        Boot.Start();
        Open(5);
        CreditsScroll credits = Opened<CreditsScroll>(FullScreenMenus.credits);
        // Three seconds is enough for the credits to start scrolling without reaching either end.
        Host.Run(3f);
        // The log shows the height used for the scroll content.
        Assert.Contains("Interpreted height as 2400", Debug.lines);
        Assert.InRange(credits.scrollRect.verticalNormalizedPosition, 0.01f, 0.99f);
        Assert.Contains(credits.gods, god => god.gameObject.activeSelf);
        Image scrim = Singleton<MenuSystem>.instance.activeBackground.darkenScrim;
        // While the credits are open, the background's scrim is more than half dark.
        Assert.True(scrim.color.a > 0.5f);

        // Going back hides the credits, returns control to the main menu and clears the scrim to
        // fully transparent.
        Boot.Press(KeyCode.Escape, 1f);
        Assert.True(Opened<MainMenu>(FullScreenMenus.main).hasControl);
        Assert.False(credits.gameObject.activeSelf);
        Assert.Equal(0f, scrim.color.a);
    }
}
