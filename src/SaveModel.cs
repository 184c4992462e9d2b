using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Keeps the game's saved data in one file under Application.persistentDataPath: the system part (the options of
/// this machine, from each ISavableSystem) and the user part (the profile and progress, from each ISavableUser),
/// each savable's SaveDict under its type's name. Loads it at start and hands every savable its dict, an empty
/// one when there is nothing saved yet, so that its defaults apply.
/// </summary>
public class SaveModel : Singleton<SaveModel>
{
    private const string SAVE_FILE_NAME = "SaveData.json";
    private const string SYSTEM_SECTION = "system";
    private const string USER_SECTION = "user";

    // What the file holds (or will hold at the next write), by section and savable.
    private Dictionary<string, SaveDict> systemDicts = new Dictionary<string, SaveDict>();
    private Dictionary<string, SaveDict> userDicts = new Dictionary<string, SaveDict>();

    private string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME); }
    }

    void Start()
    {
        Load();
    }

    /// <summary>Saves the user data; the system data (options) too when saveSystem is set.</summary>
    public void Save(bool saveSystem)
    {
        List<string> saved = new List<string>();
        if (saveSystem)
        {
            saved.AddRange(GatherSystem());
        }
        saved.AddRange(GatherUser());
        WriteFile(saved);
    }

    /// <summary>Saves the system data (options) alone.</summary>
    public void SaveSystem()
    {
        WriteFile(GatherSystem());
    }

    private static List<ISavableSystem> SavablesSystem()
    {
        List<ISavableSystem> savables = new List<ISavableSystem>();
        if (Singleton<OptionsModel>.instance != null)
        {
            savables.Add(Singleton<OptionsModel>.instance);
        }
        return savables;
    }

    private static List<ISavableUser> SavablesUser()
    {
        List<ISavableUser> savables = new List<ISavableUser>();
        if (Singleton<MultiplayerController>.instance != null)
        {
            savables.Add(Singleton<MultiplayerController>.instance);
        }
        if (Singleton<LevelModel>.instance != null)
        {
            savables.Add(Singleton<LevelModel>.instance);
        }
        return savables;
    }

    // Takes each savable's dict for the next write; gives back a line for the log about each.
    private List<string> GatherSystem()
    {
        List<string> gathered = new List<string>();
        foreach (ISavableSystem savable in SavablesSystem())
        {
            SaveDict saveDict = savable.GetSaveDictSystem();
            systemDicts[savable.GetType().Name] = saveDict;
            gathered.Add("Saved system " + savable.GetType().Name + ": " + saveDict);
        }
        return gathered;
    }

    private List<string> GatherUser()
    {
        List<string> gathered = new List<string>();
        foreach (ISavableUser savable in SavablesUser())
        {
            SaveDict saveDict = savable.GetSaveDictUser();
            userDicts[savable.GetType().Name] = saveDict;
            gathered.Add("Saved user " + savable.GetType().Name + ": " + saveDict);
        }
        return gathered;
    }

    private void WriteFile(List<string> saved)
    {
        Dictionary<string, Dictionary<string, SaveDict>> file = new Dictionary<string, Dictionary<string, SaveDict>>
        {
            { SYSTEM_SECTION, systemDicts },
            { USER_SECTION, userDicts },
        };
        File.WriteAllText(SavePath, JsonSerializer.Serialize(file, SaveDict.jsonOptions));
        foreach (string line in saved)
        {
            Debug.Log(line);
        }
    }

    private void Load()
    {
        systemDicts = new Dictionary<string, SaveDict>();
        userDicts = new Dictionary<string, SaveDict>();
        if (File.Exists(SavePath))
        {
            Dictionary<string, Dictionary<string, SaveDict>> file = null;
            try
            {
                file = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, SaveDict>>>(File.ReadAllText(SavePath), SaveDict.jsonOptions);
            }
            catch (JsonException e)
            {
                Debug.Log("Unreadable save at " + SavePath + ", defaults apply: " + e.Message);
            }
            systemDicts = file?.GetValueOrDefault(SYSTEM_SECTION) ?? systemDicts;
            userDicts = file?.GetValueOrDefault(USER_SECTION) ?? userDicts;
        }
        else
        {
            Debug.Log("No save at " + SavePath + ", defaults apply");
        }

        foreach (ISavableSystem savable in SavablesSystem())
        {
            savable.LoadSaveDictSystem(Section(systemDicts, savable.GetType().Name, SYSTEM_SECTION));
        }
        foreach (ISavableUser savable in SavablesUser())
        {
            savable.LoadSaveDictUser(Section(userDicts, savable.GetType().Name, USER_SECTION));
        }
    }

    private static SaveDict Section(Dictionary<string, SaveDict> dicts, string name, string section)
    {
        SaveDict saveDict;
        if (dicts.TryGetValue(name, out saveDict))
        {
            Debug.Log("Loaded " + section + " " + name + ": " + saveDict);
            return saveDict;
        }
        return new SaveDict();
    }
}
