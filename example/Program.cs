using System;
using System.Collections.Generic;
using System.Globalization;
using InControl;
using Steamworks;
using UnityEngine;

// Plays Unity's part: builds the boot scene, runs the frame loop, and turns each line typed on standard input into input, then lets a
// second pass: a key name (Escape, Return, DownArrow, A...) pressed for one frame, or held for the seconds that follow it (Space 1.5);
// `pad N CONTROL` (pad 1 Action1, pad 2 DPadUp) a control of pad N pressed for one frame, the pad plugged in at its first use; an
// empty line just lets a second pass. With STEAM_PERSONA set, the Steam stand-in is signed in under that persona. Debug.Log lines
// are printed. It ends at Application.Quit or at the end of the input.
public static class Program
{
    static readonly Dictionary<int, InputDevice> pads = new Dictionary<int, InputDevice>();

    public static void Main()
    {
        string persona = Environment.GetEnvironmentVariable("STEAM_PERSONA");
        if (!string.IsNullOrEmpty(persona))
        {
            SteamManager.Initialized = true;
            SteamFriends.PersonaName = persona;
        }
        BootScene.Build();
        Host.Run(2f);
        string line;
        while (!Host.quitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            float seconds = 0f;
            if (words.Length == 3 && words[0] == "pad" && int.TryParse(words[1], out int pad)
                && Enum.TryParse(words[2], true, out InputControlType control))
                TapPad(pad, control);
            else if (words.Length > 0 && words.Length <= 2 && Enum.TryParse(words[0], true, out KeyCode key)
                && (words.Length == 1 || float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)))
                PressKey(key, seconds);
            else if (words.Length > 0)
                Debug.Log("Not a key: " + line.Trim());
            Host.Run(1f);
        }
        Host.Run(1f);
    }

    static void PressKey(KeyCode key, float seconds)
    {
        if (seconds <= 0f)
        {
            Input.Press(key);
            return;
        }
        Input.Hold(key);
        Host.Run(seconds);
        Input.Release(key);
    }

    static void TapPad(int number, InputControlType control)
    {
        if (!pads.TryGetValue(number, out InputDevice pad))
        {
            pad = pads[number] = new InputDevice("Pad " + number);
            InputManager.Devices.Add(pad);
        }
        pad.GetControl(control).SetState(true);
        Host.Frame();
        pad.GetControl(control).SetState(false);
    }
}
