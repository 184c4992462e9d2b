/*
 * Runs the game's start routine, Program.Main, on scripted console lines with an optional Steam
 * persona in the environment, then checks the debug lines it printed. RunStart isolates each run
 * and restores the console and environment afterwards.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The start as a player runs it: typed lines (keys, held keys, pads) and a Steam persona, into a level whose scene BootScene registers.
public class StartTests
{
    // Runs the start on these input lines, in a new save folder, and returns what it printed.
    static string[] RunStart(string persona, params string[] lines)
    {
        Host.Reset();
        // Exceptions are rethrown so that an error inside the start fails the test instead of only
        // being logged.
        Host.rethrowExceptions = true;
        Application.persistentDataPath = Boot.NewSaveFolder();
        Environment.SetEnvironmentVariable("STEAM_PERSONA", persona);
        // The count is taken before the run so that only this run's lines are returned.
        int printed = Debug.lines.Count;
        TextReader input = Console.In;
        Console.SetIn(new StringReader(string.Join("\n", lines)));
        try
        {
            Program.Main();
        }
        finally
        {
            // Restored in finally so a throwing start does not leave later tests reading this
            // script.
            Console.SetIn(input);
            Environment.SetEnvironmentVariable("STEAM_PERSONA", null);
        }
        return Debug.lines.Skip(printed).ToArray();
    }

    [Fact]
    public void TheSteamPersonaPlaysALevelAndAHeldLockInEndsTheRound()
    {
        string[] printed = RunStart("Ann", "Return", "Return", "Return", "", "", "", "Space", "", "", "Space 1.5", "", "", "", "", "Return", "", "");
        Assert.Contains("Player added: ANN (Any)", printed);
        Assert.Contains("Activate round: Round 2", printed);
    }

    [Fact]
    public void FourPadsJoinMegaCoopPickTeamsAndEnterALevel()
    {
        // Per pad: Action1 joins, DPadUp steps from blank to A, Action1 takes it, Action1 on the
        // blank ends, Action1 submits.
        string[] lines = new[] { "DownArrow", "DownArrow", "DownArrow", "Return" }
            .Concat(Enumerable.Range(1, 4).SelectMany(n => new[] { "Action1", "DPadUp", "Action1", "Action1", "Action1" }.Select(c => "pad " + n + " " + c)))
            .Concat(new[] { "pad 1 Action1", "pad 1 Action1", "pad 1 Action1", "pad 1 Action1", "", "", "", "", "", "", "" })
            .Concat(Enumerable.Range(1, 4).Select(n => "pad " + n + " Action1")).Concat(new[] { "", "", "" }).ToArray();
        string[] printed = RunStart(null, lines);
        // All four pads are named A, so they differ only by their controller IDs.
        Assert.Equal(new[] { "P1", "P2", "P3", "P4" }.Select(id => "Player added: A (" + id + ")"), printed.Where(l => l.StartsWith("Player added")));
        Assert.Contains("Registered 2 teams", printed);
        Assert.Equal(2, printed.Count(l => l == "Activate round: Round 1"));
    }
}
