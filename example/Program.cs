using System;
using UnityEngine;

// Plays Unity's part: builds the boot scene, runs the frame loop, and turns each line typed on standard input into a key pressed for
// one frame (a key name such as Escape, Return, DownArrow or A; an empty line just lets a second pass). Debug.Log lines are printed.
// It ends at Application.Quit or at the end of the input.
public static class Program
{
    public static void Main()
    {
        BootScene.Build();
        Host.Run(2f);
        string line;
        while (!Host.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (Enum.TryParse(line, true, out KeyCode key) && line.Length > 0)
                Input.Press(key);
            else if (line.Length > 0)
                Debug.Log("Not a key: " + line);
            Host.Run(1f);
        }
        Host.Run(1f);
    }
}
