/*
 * Runs an options screen with two kinds of settings. Audio volumes go straight to the shared
 * OptionsModel singleton whenever a slider moves. Resolution, fullscreen and quality preset are
 * held as target values and reach OptionsModel only when Apply is pressed. OnActivate reloads
 * every current/target pair from OptionsModel and clears the dirty flags, so reopening the menu
 * discards choices that were never applied. Each display control compares its target with the last
 * applied value to set a dirty flag, and UpdateApplyButton styles the apply button from the three
 * flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : FullScreenMenu
{
    //audio options
    public Slider masterVolumeSlider;
    public Text masterVolumeSliderPairText;
    public Slider sfxVolumeSlider;
    public Text sfxVolumeSliderPairText;
    public Slider musicVolumeSlider;
    public Text musicVolumeSliderPairText;

    //resolution options
    public Text resolutionButtonText;
    public ButtongroupButton resolutionButton;
    public MultiButton resolutionForwardButton;
    public MultiButton resolutionBackButton;
    /// <summary>
    /// currentResolution is the last applied value and targetResolution is what the picker shows;
    /// the two differ in width or height exactly while resolutionDirty is true.
    /// </summary>
    Resolution currentResolution;
    Resolution targetResolution;

    //fullscreen options
    public Button fullscreenButton;
    public Text fullscreenButtonText;
    public GameObject fullscreenCheckMark;
    public GameObject fullscreenCross;
    bool currentFullscreenSetting;
    bool targetFullscreenSetting;

    //quality preset options
    public Text qualityButtonText;
    public ButtongroupButton qualityButton;
    public MultiButton qualityForwardButton;
    public MultiButton qualityBackButton;
    string currentQualityPreset;
    string targetQualityPreset;

    //apply button options
    public Button applyButton;
    public Text applyButtonText;
    public Color applyButtonHighlightGreen;
    public Color applyButtonNormalGreen;
    public Color applyButtonHighlightRed;
    public Color applyButtonNormalRed;
    /// <summary>
    /// Each flag is true while its target differs from the applied value, and any one being true
    /// turns the apply button red.
    /// </summary>
    bool resolutionDirty = false;
    bool fullscreenDirty = false;
    bool qualityDirty = false;

    protected override void Start()
    {
        base.Start();
    }

    public override void OnActivate()
    {
        base.OnActivate();

        //set audio levels and initiate buttons
        masterVolumeSlider.value = Singleton<OptionsModel>.instance.masterVolume;
        // The stored volume is multiplied by 100 and shown as a whole number right-aligned in
        // three characters, so 0.5 is shown as " 50".
        masterVolumeSliderPairText.text = string.Format("{0,3:##0}", Singleton<OptionsModel>.instance.masterVolume*100);

        sfxVolumeSlider.value = Singleton<OptionsModel>.instance.soundFXVolume;
        sfxVolumeSliderPairText.text = string.Format("{0,3:##0}", Singleton<OptionsModel>.instance.soundFXVolume * 100);

        musicVolumeSlider.value = Singleton<OptionsModel>.instance.musicVolume;
        musicVolumeSliderPairText.text = string.Format("{0,3:##0}", Singleton<OptionsModel>.instance.musicVolume * 100);


        //set resolution options and initiate buttons
        currentResolution = Singleton<OptionsModel>.instance.resolutionMode;
        // The target starts equal to the applied value, so nothing counts as pending until the
        // player changes it.
        targetResolution = currentResolution;
        resolutionButtonText.text = targetResolution.width.ToString() + " x " + targetResolution.height.ToString();


        //set fullscreen options and initiate buttons
        currentFullscreenSetting = Singleton<OptionsModel>.instance.fullScreenMode;
        targetFullscreenSetting = currentFullscreenSetting;

        if (targetFullscreenSetting)
        {
            fullscreenCheckMark.SetActive(true);
            fullscreenCross.SetActive(false);

        }
        else
        {
            fullscreenCheckMark.SetActive(false);
            fullscreenCross.SetActive(true);
        }


        //set quality preset options and initiate buttons
        currentQualityPreset = Singleton<OptionsModel>.instance.customQuality ? "Custom" : Singleton<OptionsModel>.instance.currentQuality;
        targetQualityPreset = currentQualityPreset;
        qualityButtonText.text = targetQualityPreset;


        //update apply button
        resolutionDirty = fullscreenDirty = qualityDirty = false;
        UpdateApplyButton();
    }

    public override void BackButtonPressed()
    {
        Debug.Log("save and go back!");

        //save our options settings on exit
        Singleton<SaveModel>.instance.SaveSystem();

        base.BackButtonPressed();
    }

    public void MasterVolumeChanged(float volume)
    {
        // The volume is applied at once. The label is then read back from the model rather than
        // from the slider argument, so it shows whatever SetMasterVolume stored.
        Singleton<OptionsModel>.instance.SetMasterVolume(volume);
        masterVolumeSliderPairText.text = string.Format("{0,3:##0}", Singleton<OptionsModel>.instance.masterVolume * 100);
    }

    public void SFXVolumeChanged(float volume)
    {
        Singleton<OptionsModel>.instance.SetSFXVolume(volume);
        sfxVolumeSliderPairText.text = string.Format("{0,3:##0}", Singleton<OptionsModel>.instance.soundFXVolume * 100);
    }

    public void MusicVolumeChanged(float volume)
    {
        Singleton<OptionsModel>.instance.SetMusicVolume(volume);
        musicVolumeSliderPairText.text = string.Format("{0,3:##0}", Singleton<OptionsModel>.instance.musicVolume * 100);
    }

    public void ResolutionForward()
    {
        // Only width and height are compared. Stepping forward and then back to the applied
        // resolution clears the flag again, and the button returns to green.
        targetResolution = Singleton<OptionsModel>.instance.GetNextResolution(targetResolution);

        if (targetResolution.width != currentResolution.width || targetResolution.height != currentResolution.height)
        {
            resolutionDirty = true;
            UpdateApplyButton();
        }
        else
        {
            resolutionDirty = false;
            UpdateApplyButton();
        }

        resolutionButtonText.text = targetResolution.width.ToString() + " x " + targetResolution.height.ToString();
    }

    public void ResolutionBack()
    {
        targetResolution = Singleton<OptionsModel>.instance.GetPreviousResolution(targetResolution);

        if (targetResolution.width != currentResolution.width || targetResolution.height != currentResolution.height)
        {
            resolutionDirty = true;
            UpdateApplyButton();
        }
        else
        {
            resolutionDirty = false;
            UpdateApplyButton();
        }

        resolutionButtonText.text = targetResolution.width.ToString() + " x " + targetResolution.height.ToString();
    }

    public void FullscreenButtonPressed()
    {
        // Only the target flips here; the screen mode changes when Apply is pressed.
        targetFullscreenSetting = !targetFullscreenSetting;

        if (targetFullscreenSetting)
        {
            fullscreenCheckMark.SetActive(true);
            fullscreenCross.SetActive(false);

        }
        else
        {
            fullscreenCheckMark.SetActive(false);
            fullscreenCross.SetActive(true);
        }

        //make fullscreen dirty if a new mode is chosen, undirty if the mode is the same
        fullscreenDirty = (currentFullscreenSetting != targetFullscreenSetting) ? true : false;
        UpdateApplyButton();

    }

    public void QualityForward()
    {
        // Presets are compared as strings. Stepping to another preset and back to the applied one
        // leaves nothing pending.
        targetQualityPreset = Singleton<OptionsModel>.instance.GetNextQualityPreset(targetQualityPreset);

        if (targetQualityPreset != currentQualityPreset)
        {
            qualityDirty = true;
            UpdateApplyButton();
        }
        else
        {
            qualityDirty = false;
            UpdateApplyButton();
        }
        qualityButtonText.text = targetQualityPreset;
    }

    public void QualityBack()
    {
        targetQualityPreset = Singleton<OptionsModel>.instance.GetPreviousQualityPreset(targetQualityPreset);

        if (targetQualityPreset != currentQualityPreset)
        {
            qualityDirty = true;
            UpdateApplyButton();
        }
        else
        {
            qualityDirty = false;
            UpdateApplyButton();
        }

        qualityButtonText.text = targetQualityPreset;
    }

    public void ApplyButtonPressed()
    {
        Debug.Log("Apply");

        // Only dirty settings are sent, in this order: fullscreen, resolution, then quality. After
        // each is sent, its current value is set to the target so later comparisons measure from
        // the new applied state.
        if (fullscreenDirty)
        {
            Singleton<OptionsModel>.instance.SetFullscreen(targetFullscreenSetting);
            currentFullscreenSetting = targetFullscreenSetting;
            fullscreenDirty = false;
        }

        if (resolutionDirty)
        {
            Singleton<OptionsModel>.instance.SetResolution(targetResolution);
            currentResolution = targetResolution;
            resolutionDirty = false;
        }

        if (qualityDirty)
        {
            Singleton<OptionsModel>.instance.SetQualityPreset(targetQualityPreset);
            currentQualityPreset = targetQualityPreset;
            qualityDirty = false;
        }

        // All flags are now false, so this turns the button green and shows the applied message.
        UpdateApplyButton();
    }

    private void UpdateApplyButton()
    {
        // ColorBlock is a struct, so it is copied, edited and assigned back. Changing
        // applyButton.colors fields in place would not affect the button.
        if (resolutionDirty || fullscreenDirty || qualityDirty)
        {
            applyButtonText.text = "Apply Settings";
            ColorBlock cb = applyButton.colors;
            cb.normalColor = applyButtonNormalRed;
            cb.highlightedColor = applyButtonHighlightRed;
            applyButton.colors = cb;
        }
        else
        {
            applyButtonText.text = "Current Settings Applied";
            ColorBlock cb = applyButton.colors;
            cb.normalColor = applyButtonNormalGreen;
            cb.highlightedColor = applyButtonHighlightGreen;
            applyButton.colors = cb;
        }
    }
}
