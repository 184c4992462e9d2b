using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one global player: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh start of the game from its boot scene, as the example starts it, with its saves in a folder of the test's own.
public static class Boot
{
    public static string NewSaveFolder()
    {
        // A random folder name per call keeps each test's saves apart from every other test's.
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Starts the game on the given save folder (a new one when null) and runs until the main menu has control.</summary>
    public static void Start(string saveFolder = null)
    {
        Host.Reset();
        Host.rethrowExceptions = true;
        // Set before the boot scene is built, so the models it starts read and write their saves
        // in this folder.
        Application.persistentDataPath = saveFolder ?? NewSaveFolder();
        BootScene.Build();
        Host.Run(2f);
    }

    /// <summary>Presses a key for one frame, then lets the menus react for the given seconds.</summary>
    public static void Press(KeyCode key, float seconds = 0.5f)
    {
        Input.Press(key);
        Host.Run(seconds);
    }

    /// <summary>Puts a round's piece at its target moved by the offset and turned by the spin (degrees about y).</summary>
    public static void Place(RoundInstance round, Vector3 offset, float spin = 0f)
    {
        round.activePushedObject.transform.position = round.targetPosition.position + offset;
        // The spin turns the piece about world y after the target's own rotation; a spin of 0
        // gives the target's rotation exactly.
        round.activePushedObject.transform.rotation = Quaternion.Euler(0f, spin, 0f) * round.targetPosition.rotation;
    }
}
