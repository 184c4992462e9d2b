/*
 * Holds the game's player-facing settings (quality preset and individual graphics options, screen
 * mode and resolution, three volume levels, field of view, terrain detail and key bindings) and
 * pushes each change straight into Unity's QualitySettings, Screen, PlayerPrefs or the
 * AudioController. UI code asks the GetNext/GetPrevious helpers for the neighbouring value in a
 * fixed cycle, then passes that value to the matching Set method. Each per-option graphics setter
 * then moves the model into the "Custom" preset through SetQualityPreset, which keeps the edited
 * values across the level switch. Defaults are read once from the engine by InitializeDefaults,
 * which both Start and LoadSaveDictSystem call, and the save system round-trips volumes, quality
 * and bindings as a SaveDict.
 */
using System.Collections.Generic;
using UnityEngine;
using InControl;

public class OptionsModel : Singleton<OptionsModel>, ISavableSystem {
    /// <summary>
    /// Makes InitializeDefaults run once, whichever of Start or LoadSaveDictSystem reaches it
    /// first; a second run would overwrite loaded values with engine defaults.
    /// </summary>
    private bool initialized = false;
    
    /// <summary>
    /// Raised by UpdateFOV with the new value; it stays null when nobody listens, which UpdateFOV
    /// checks.
    /// </summary>
    public System.Action<float> fovUpdated;
    /// <summary>
    /// Raised by ToggleTerrainDetail with the new on/off state.
    /// </summary>
    public System.Action<bool> showTerrainDetails;
    
    /// <summary>
    /// Copy of QualitySettings.names; SetQualityPreset maps a preset name to its level with IndexOf
    /// on this list.
    /// </summary>
    public System.Collections.Generic.List<string> qualityPresets {get; private set;}
    /// <summary>
    /// True after any individual graphics option changes or a custom save loads; it picks the
    /// branch LoadSaveDictSystem takes and is saved as is.
    /// </summary>
    public bool customQuality {get; private set;}
    /// <summary>
    /// Name of the last named preset applied; it is left unchanged while customQuality is true.
    /// </summary>
    public string currentQuality {get; private set;}

    /// <summary>
    /// Snapshot of Screen.resolutions taken at initialization; the resolution cycling helpers read
    /// Screen.resolutions afresh instead.
    /// </summary>
    public System.Collections.Generic.List<Resolution> resolutionModes {get; private set;}
    public bool fullScreenMode {get; private set;}
    public Resolution resolutionMode {get; private set;}
    public float masterVolume {get; private set;}
    public float soundFXVolume {get; private set;}
    public float musicVolume {get; private set;}

    public AnisotropicFiltering anisotropicFilteringMode {get; private set;}
    public int antiAliasingMode {get; private set;}
    public int shadowCascadesCount {get; private set;}
    public float shadowDistanceSetting {get; private set;}
    public float shadowNearPlaneSetting {get; private set;}
    public ShadowProjection shadowProjectionMode {get; private set;}
    public ShadowResolution shadowResolutionMode {get; private set;}
    public int vsyncCountSetting {get; private set;}
    public float fovSetting {get; private set;}
    public bool drawTerrainDetails {get; private set;}

    public enum BoundKeys
    {
        Left_Group_Move_Up,
        Left_Group_Move_Down,
        Left_Group_Move_Left,
        Left_Group_Move_Right,
        Right_Group_Move_Up,
        Right_Group_Move_Down,
        Right_Group_Move_Left,
        Right_Group_Move_Right,
        Lock_In_or_Confirm, // changing this probably wont work, the locking is very tied to these
        
    }
    /// <summary>
    /// Default bindings: WASD drives the left group, the arrow keys drive the right group, and
    /// Space locks in or confirms. LoadSaveDictSystem replaces the whole dictionary with the saved
    /// one when present.
    /// </summary>
    public Dictionary<BoundKeys, KeyCode> keyBindings = new Dictionary<BoundKeys, KeyCode>(){
        { BoundKeys.Left_Group_Move_Up, KeyCode.W },
        { BoundKeys.Left_Group_Move_Down, KeyCode.S },
        { BoundKeys.Left_Group_Move_Left, KeyCode.A },
        { BoundKeys.Left_Group_Move_Right, KeyCode.D },
        { BoundKeys.Right_Group_Move_Up, KeyCode.UpArrow },
        { BoundKeys.Right_Group_Move_Down, KeyCode.DownArrow },
        { BoundKeys.Right_Group_Move_Right, KeyCode.RightArrow },
        { BoundKeys.Right_Group_Move_Left, KeyCode.LeftArrow },
        { BoundKeys.Lock_In_or_Confirm, KeyCode.Space },

    };

    void Start()
    {
        InitializeDefaults();
    }

    void InitializeDefaults() {
        if (initialized) return;
        initialized = true;
        qualityPresets = new System.Collections.Generic.List<string>(QualitySettings.names);
        customQuality = false;
        // The name is looked up by the engine's current level index, so qualityPresets must hold
        // every name in engine order.
        currentQuality = qualityPresets[QualitySettings.GetQualityLevel()];


        anisotropicFilteringMode = QualitySettings.anisotropicFiltering;
        antiAliasingMode = QualitySettings.antiAliasing;
        shadowCascadesCount = QualitySettings.shadowCascades;
        shadowDistanceSetting = QualitySettings.shadowDistance;
        shadowNearPlaneSetting = QualitySettings.shadowNearPlaneOffset;
        shadowProjectionMode = QualitySettings.shadowProjection;
        shadowResolutionMode = QualitySettings.shadowResolution; 
        vsyncCountSetting = QualitySettings.vSyncCount;
        // Field of view starts at a fixed 60 instead of being read from a camera.
        fovSetting = 60;
        drawTerrainDetails = true;

        fullScreenMode = Screen.fullScreen;
        resolutionMode = Screen.currentResolution;
        resolutionModes = new System.Collections.Generic.List<Resolution>(Screen.resolutions);

        // All three volumes start at 0.7 and are pushed through the setters at once, so the mixer
        // matches the model.
        masterVolume = 0.7f;
        soundFXVolume = 0.7f;
        musicVolume = 0.7f;

        SetMasterVolume(masterVolume);

        SetSFXVolume(soundFXVolume);

        SetMusicVolume(musicVolume);
    }

    /// <summary>
    /// Stores the value and notifies listeners; nothing here applies it to a camera or saves it.
    /// </summary>
    public void UpdateFOV(float fovSetting) {
        this.fovSetting = fovSetting;
        if (fovUpdated != null) fovUpdated(fovSetting);
    }

    /// <summary>
    /// Flips the flag, notifies listeners and returns the new state for a toggle control to show.
    /// </summary>
    public bool ToggleTerrainDetail() {
        drawTerrainDetails = !drawTerrainDetails;
        if (showTerrainDetails != null) showTerrainDetails(drawTerrainDetails);
        return drawTerrainDetails;
    }

    /// <summary>
    /// Filtering is enabled only from Disable; Enable or ForceEnable both go to Disable. The result
    /// tells whether filtering is now on, and either way the settings become custom.
    /// </summary>
    public bool ToggleAnistropicFiltering() {
        if(anisotropicFilteringMode == AnisotropicFiltering.Disable) {
            anisotropicFilteringMode = AnisotropicFiltering.Enable;
            QualitySettings.anisotropicFiltering = anisotropicFilteringMode;
            SetQualityPreset("Custom");
            return true;
        }

        anisotropicFilteringMode = AnisotropicFiltering.Disable;
        QualitySettings.anisotropicFiltering = anisotropicFilteringMode;
        SetQualityPreset("Custom");
        return false;
    }

    public void SetMasterVolume(float volume) {
        // Clamped to 0..1, so 1.3 becomes 1 and -0.2 becomes 0 before reaching the mixer.
        masterVolume = Mathf.Clamp(volume, 0, 1);
        AudioController.instance.SetMasterVolume(masterVolume);
    }

    public void SetSFXVolume(float volume) {
        // One value drives both the SoundEffects and the UI mixer groups.
        soundFXVolume = Mathf.Clamp(volume, 0, 1);
        AudioController.instance.SetMixerGroupVolume(soundFXVolume, AudioGroupEnum.SoundEffects);
        AudioController.instance.SetMixerGroupVolume(soundFXVolume, AudioGroupEnum.UI);
    }
    public void SetMusicVolume(float volume) {
        musicVolume = Mathf.Clamp(volume, 0, 1);
        AudioController.instance.SetMixerGroupVolume(musicVolume, AudioGroupEnum.Music);
    }

    /// <summary>
    /// Cycles 0 → 2 → 4 → 8 → 0; any other input, such as 1, falls back to 0.
    /// </summary>
    public int GetNextAntialiasing(int currentAntialiasing) {
        if(currentAntialiasing == 0) return 2;
        if(currentAntialiasing == 2) return 4;
        if(currentAntialiasing == 4) return 8;
        else return 0;
    }
    /// <summary>
    /// Reverse cycle 0 → 8 → 4 → 2 → 0; any value other than 0, 2 or 4 yields 4.
    /// </summary>
    public int GetPreviousAntialiasing(int currentAntialiasing) {
        if(currentAntialiasing == 0) return 8;
        if(currentAntialiasing == 2) return 0;
        if(currentAntialiasing == 4) return 2;
        else return 4;
    }
    /// <summary>
    /// The sample count is written to the engine first, so SetQualityPreset("Custom") can snapshot
    /// it and write it back after switching level.
    /// </summary>
    public void SetAntialiasing(int newAntialiasing) {
        antiAliasingMode = newAntialiasing;
        QualitySettings.antiAliasing = antiAliasingMode;
        SetQualityPreset("Custom");
    }

    /// <summary>
    /// Cycles 0 → 1 → 2 → 0; any other count goes to 0.
    /// </summary>
    public int GetNextVsync(int currentVsync) {
        if(currentVsync == 0) return 1;
        if(currentVsync == 1) return 2;
        else return 0;
    }
    /// <summary>
    /// Reverse cycle 0 → 2 → 1 → 0; values other than 0 and 1 yield 1.
    /// </summary>
    public int GetPreviousVsync(int currentVsync) {
        if(currentVsync == 0) return 2;
        if(currentVsync == 1) return 0;
        else return 1;
    }
    /// <summary>
    /// Cycles 0 → 2 → 4 → 0; any value other than 0 and 4, 2 included, goes to 4.
    /// </summary>
    public int GetNextShadowCascade(int currentShadowCascade) {
        if(currentShadowCascade == 4) return 0;
        if(currentShadowCascade == 0) return 2;
        else return 4;
    }
    /// <summary>
    /// Reverse cycle 0 → 4 → 2 → 0; any value other than 4 and 0 goes to 0.
    /// </summary>
    public int GetPreviousShadowCascade(int currentShadowCascade) {
        if(currentShadowCascade == 4) return 2;
        if(currentShadowCascade == 0) return 4;
        else return 0;
    }
    public void SetVsync(int newVsync) {
        vsyncCountSetting = newVsync;
        QualitySettings.vSyncCount = vsyncCountSetting;
        SetQualityPreset("Custom");
    }

    /// <summary>
    /// With two projection modes, both next and previous swap CloseFit and StableFit; anything not
    /// CloseFit becomes CloseFit.
    /// </summary>
    public ShadowProjection GetNextShadowProjection(ShadowProjection currentProjection) {
        if(currentProjection == ShadowProjection.CloseFit) return ShadowProjection.StableFit;
        else return ShadowProjection.CloseFit;
    }
    public ShadowProjection GetPreviousShadowProjection(ShadowProjection currentProjection) {
        if(currentProjection == ShadowProjection.CloseFit) return ShadowProjection.StableFit;
        else return ShadowProjection.CloseFit;
    }
    public void SetShadowProjection(ShadowProjection newProjection) {
        shadowProjectionMode = newProjection;
        QualitySettings.shadowProjection = shadowProjectionMode;
        SetQualityPreset("Custom");
    }

    /// <summary>
    /// Cycles Low → Medium → High → VeryHigh → Low; Medium and any other value fall to the final
    /// branch and return High.
    /// </summary>
    public ShadowResolution GetNextShadowResolution(ShadowResolution currentResolution) {
        if(currentResolution == ShadowResolution.High) return ShadowResolution.VeryHigh;
        if(currentResolution == ShadowResolution.VeryHigh) return ShadowResolution.Low;
        if(currentResolution == ShadowResolution.Low) return ShadowResolution.Medium;
        else return ShadowResolution.High;
    }
    /// <summary>
    /// Reverse cycle VeryHigh → High → Medium → Low → VeryHigh; Medium and any other value return
    /// Low.
    /// </summary>
    public ShadowResolution GetPreviousShadowResolution(ShadowResolution currentResolution) {
        if(currentResolution == ShadowResolution.High) return ShadowResolution.Medium;
        if(currentResolution == ShadowResolution.VeryHigh) return ShadowResolution.High;
        if(currentResolution == ShadowResolution.Low) return ShadowResolution.VeryHigh;
        else return ShadowResolution.Low;
    }
    public void SetShadowResolution(ShadowResolution newResolution) {
        shadowResolutionMode = newResolution;
        QualitySettings.shadowResolution = shadowResolutionMode;
        SetQualityPreset("Custom");
    }

    public void SetShadowCascade(int newCascade) {
        shadowCascadesCount = newCascade;
        QualitySettings.shadowCascades = shadowCascadesCount;
        SetQualityPreset("Custom");
    }

    /// <summary>
    /// Screen.resolutions can repeat a width and height with different refresh rates. The match is
    /// therefore the last entry in the run with the current size, and the entry after it is
    /// returned. The result wraps to the first entry, which is also returned when no size matches.
    /// Example: [800×600@60, 800×600@75, 1024×768@60] with current 800×600 matches index 1 and
    /// returns 1024×768.
    /// </summary>
    public Resolution GetNextResolution(Resolution currentResolution) {
        Resolution[] resolutions = Screen.resolutions;
        for(int i = 0; i < resolutions.Length; i++) {
            if(resolutions[i].width == currentResolution.width &&
                resolutions[i].height == currentResolution.height &&
                (i+1 == resolutions.Length || resolutions[i+1].width != currentResolution.width || resolutions[i+1].height != currentResolution.height)) {
                if(i+1 < resolutions.Length) {
                    return resolutions[i+1];
                } else {
                    return resolutions[0];
                }
            }
        }
        return resolutions[0];
    }
    /// <summary>
    /// Mirror of GetNextResolution scanning backwards. It matches the first entry in the run with
    /// the current size and returns the one before it, wrapping to the last entry, which is also
    /// the fallback. With the same list, current 1024×768 returns 800×600@75.
    /// </summary>
    public Resolution GetPreviousResolution(Resolution currentResolution) {
        Resolution[] resolutions = Screen.resolutions;
        for(int i = resolutions.Length-1; i >= 0; i--) {
            if(resolutions[i].width == currentResolution.width &&
                resolutions[i].height == currentResolution.height &&
                (i == 0 || resolutions[i-1].width != currentResolution.width || resolutions[i-1].height != currentResolution.height)) {
                if(i-1 >= 0) {
                    return resolutions[i-1];
                } else {
                    return resolutions[resolutions.Length-1];
                }
            }
        }
        return resolutions[resolutions.Length-1];
    }
    public void SetResolution(Resolution newResolution) {
        // Keeps the current fullscreen flag while changing size; the refresh rate in newResolution
        // is not passed on.
        Screen.SetResolution(newResolution.width, newResolution.height, fullScreenMode);
        resolutionMode = newResolution;

        // Stores the chosen size in PlayerPrefs so it persists beyond the session.
        PlayerPrefs.SetInt("Screenmanager Resolution Width", newResolution.width);

        PlayerPrefs.SetInt("Screenmanager Resolution Height", newResolution.height);
    }

    public void SetFullscreen(bool fullScreenSetting) {
        Screen.fullScreen = fullScreenSetting;
        fullScreenMode = fullScreenSetting;

        // Stored as 1 for fullscreen and 0 for windowed.
        PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", !fullScreenSetting ? 0 : 1);
    }

    /// <summary>
    /// Fixed cycle Simple → Good → Best → Simple over preset names; any other name, "Custom"
    /// included, goes to Simple.
    /// </summary>
    public string GetNextQualityPreset(string currentQualityPreset) {
        if(currentQualityPreset == "Good") return "Best";
        if(currentQualityPreset == "Simple") return "Good";
        return "Simple";
    }
    /// <summary>
    /// Reverse cycle Simple → Best → Good → Simple; any other name returns Good.
    /// </summary>
    public string GetPreviousQualityPreset(string currentQualityPreset) {
        if(currentQualityPreset == "Good") return "Simple";
        if(currentQualityPreset == "Simple") return "Best";
        return "Good";
    }
    /// <summary>
    /// "Custom" is treated as a named level in qualityPresets. Switching to it would apply that
    /// level's stored settings, so this branch first copies the live QualitySettings values into
    /// the fields, switches, and writes them back; the edited options survive as the custom level's
    /// values. When the engine already sits on that level, only the flag is set. Any other name
    /// clears customQuality and switches to its level.
    /// </summary>
    public void SetQualityPreset(string qualityPreset) {
        if(qualityPreset == "Custom") {
            customQuality = true;
            //Store current values
            if(QualitySettings.GetQualityLevel() != qualityPresets.IndexOf(qualityPreset)) {
                anisotropicFilteringMode = QualitySettings.anisotropicFiltering;
                antiAliasingMode = QualitySettings.antiAliasing;
                shadowCascadesCount = QualitySettings.shadowCascades;
                shadowDistanceSetting = QualitySettings.shadowDistance;
                shadowNearPlaneSetting = QualitySettings.shadowNearPlaneOffset;
                shadowProjectionMode = QualitySettings.shadowProjection;
                shadowResolutionMode = QualitySettings.shadowResolution;
                vsyncCountSetting = QualitySettings.vSyncCount;
                 int index = qualityPresets.IndexOf(qualityPreset);
                // The true argument makes the engine apply expensive changes such as anti-aliasing
                // immediately.
                QualitySettings.SetQualityLevel(index, true);
                QualitySettings.anisotropicFiltering = anisotropicFilteringMode;
                QualitySettings.antiAliasing = antiAliasingMode;
                QualitySettings.shadowCascades = shadowCascadesCount;
                QualitySettings.shadowDistance = shadowDistanceSetting;
                QualitySettings.shadowNearPlaneOffset = shadowNearPlaneSetting;
                QualitySettings.shadowProjection = shadowProjectionMode;
                QualitySettings.shadowResolution = shadowResolutionMode;
                QualitySettings.vSyncCount = vsyncCountSetting;
            }
        }
        else {
            customQuality = false;
            currentQuality = qualityPreset;
            int index = qualityPresets.IndexOf(qualityPreset);
            QualitySettings.SetQualityLevel(index, true);
            Debug.Log("Quality set to "+qualityPreset + " : " + index);
        }
    }

    // Data saving
    void DeleteAllUserData() {
        
        
    }


    /// <summary>
    /// Saves the volumes, the preset name, the custom flag, the eight individual graphics values
    /// and the key bindings; field of view, terrain detail, fullscreen and resolution are not in
    /// the dictionary.
    /// </summary>
    public SaveDict GetSaveDictSystem() {
        SaveDict data = new SaveDict();

        data.Add("masterVolume", masterVolume);
        data.Add("soundFXVolume", soundFXVolume);
        data.Add("musicVolume", musicVolume);

        data.Add("customQuality", customQuality);
        data.Add("currentQuality", currentQuality);
        data.Add("anisotropicFilteringMode", anisotropicFilteringMode);
        data.Add("antiAliasingMode", antiAliasingMode);
        data.Add("shadowCascadesCount", shadowCascadesCount);
        data.Add("shadowDistanceSetting", shadowDistanceSetting);
        data.Add("shadowNearPlaneSetting", shadowNearPlaneSetting);
        data.Add("shadowProjectionMode", shadowProjectionMode);
        data.Add("shadowResolutionMode", shadowResolutionMode);
        data.Add("vsyncCountSetting", vsyncCountSetting);

        data.Add("keyBindings", keyBindings);

        return data;
    }

    /// <summary>
    /// Defaults are set up first so each GetValueOrDefault call has a current value to fall back on
    /// when a key is absent; an empty SaveDict leaves volumes at 0.7 and re-applies the current
    /// preset.
    /// </summary>
    public void LoadSaveDictSystem(SaveDict saveDict) {
        InitializeDefaults();

        SetMasterVolume(saveDict.GetValueOrDefault<float>("masterVolume", masterVolume));
        SetSFXVolume(saveDict.GetValueOrDefault<float>("soundFXVolume", soundFXVolume));
        SetMusicVolume(saveDict.GetValueOrDefault<float>("musicVolume", musicVolume));

        keyBindings = saveDict.GetValueOrDefault<Dictionary<BoundKeys, KeyCode>>("keyBindings", keyBindings);

        customQuality = saveDict.GetValueOrDefault<bool>("customQuality", customQuality);
        if(customQuality) {
            // The switch to the custom level comes before the saved values are read, so the loaded
            // values are written over what that level held and are not replaced by it.
            SetQualityPreset("Custom");

            anisotropicFilteringMode = saveDict.GetValueOrDefault<AnisotropicFiltering>("anisotropicFilteringMode", anisotropicFilteringMode);
            antiAliasingMode = saveDict.GetValueOrDefault<int>("antiAliasingMode", antiAliasingMode);
            shadowCascadesCount = saveDict.GetValueOrDefault<int>("shadowCascadesCount", shadowCascadesCount);
            shadowDistanceSetting = saveDict.GetValueOrDefault<float>("shadowDistanceSetting", shadowDistanceSetting);
            shadowNearPlaneSetting = saveDict.GetValueOrDefault<float>("shadowNearPlaneSetting", shadowNearPlaneSetting);
            shadowProjectionMode = saveDict.GetValueOrDefault<ShadowProjection>("shadowProjectionMode", shadowProjectionMode);
            shadowResolutionMode = saveDict.GetValueOrDefault<ShadowResolution>("shadowResolutionMode", shadowResolutionMode);
            vsyncCountSetting = saveDict.GetValueOrDefault<int>("vsyncCountSetting", vsyncCountSetting);

            // The fields alone change nothing; these writes push the loaded values into the
            // engine.
            QualitySettings.anisotropicFiltering = anisotropicFilteringMode;
            QualitySettings.antiAliasing = antiAliasingMode;
            QualitySettings.shadowCascades = shadowCascadesCount;
            QualitySettings.shadowDistance = shadowDistanceSetting;
            QualitySettings.shadowNearPlaneOffset = shadowNearPlaneSetting;
            QualitySettings.shadowProjection = shadowProjectionMode;
            QualitySettings.shadowResolution = shadowResolutionMode;
            QualitySettings.vSyncCount = vsyncCountSetting;

        } else {
            // Falls back to the preset already active when no name was saved.
            SetQualityPreset(saveDict.GetValueOrDefault<string>("currentQuality", currentQuality));
        }
    }
}
