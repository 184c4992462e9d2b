using UnityEngine;

/// <summary>
/// Gives the text to show for a string of the game. The keys are the English text, and English is the
/// only language, so a key is its own text.
/// </summary>
public class LocalizationModel : Singleton<LocalizationModel>
{
    public string GetLocalizedString(string key)
    {
        return key;
    }
}
