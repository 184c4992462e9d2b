/*
 * Keeps a group of characters showing the same look. ApplyCustomizationSet pushes skin tone, team
 * colour and hat to every character and remembers the set as currentSetting, while each Change
 * method updates one field of currentSetting and pushes only that field.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelCustomizationGroup : MonoBehaviour
{
    public Transform cameraPosition;
    public List<HumanoidPusher> characters;
    public List<DefaultPlayerCustomizationSetting> defaultSettings;

    public DefaultPlayerCustomizationSetting currentSetting;

    public DefaultPlayerCustomizationSetting GetCurrentSetting()
    {
        return currentSetting;
    }

    /// <summary>
    /// Applies skin, then team colour, then hat to each character before storing the set.
    /// </summary>
    public void ApplyCustomizationSet(DefaultPlayerCustomizationSetting set)
    {
        foreach (HumanoidPusher character in characters)
        {
            character.SwapSkin(set.skinTone);
            character.SwapTeamColour(set.teamColor);
            character.SwapHat(set.hatID);
        }
        currentSetting = set;
    }

    public void ChangeSkin(SkinTone skinTone)
    {
        // The field is written before the loop, so an empty characters list still updates
        // currentSetting.
        currentSetting.skinTone = skinTone;
        foreach (HumanoidPusher character in characters)
        {
            character.SwapSkin(skinTone);
        }
    }

    public void ChangeTeamColor(TeamColor teamColor)
    {
        currentSetting.teamColor = teamColor;
        foreach (HumanoidPusher character in characters)
        {
            character.SwapTeamColour(teamColor);
        }
    }

    public void changeHatID(HatID hatID)
    {
        currentSetting.hatID = hatID;
        foreach (HumanoidPusher character in characters)
        {
            character.SwapHat(hatID);
        }
    }
}
