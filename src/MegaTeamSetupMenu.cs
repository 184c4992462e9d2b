/*
 * Lets mega co-op players pick teams. Initialize, run on each activation, rebuilds playerTeams:
 * players restore their team from MultiplayerController's registered teams, and the rest are dealt
 * round-robin over a starting set of teams. Each frame Update reads every player's controller and
 * moves them left or right through MovePlayer, which skips full teams and refreshes the team
 * displays and the continue button. Continuing clears the registered teams and registers each
 * non-empty team in index order.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.UI;

// Mega co-op teams: each registered player moves between the teams with their own controller (left / right), a team holding
// up to its group's fullCount; going on registers every team that has players and opens level select.
public class MegaTeamSetupMenu : FullScreenMenu
{
    /// <summary>
    /// Team index i in playerTeams is teamGroups[i]; each group's fullCount caps its players.
    /// </summary>
    public List<MegaTeamSelectTeamGroup> teamGroups;
    public Button continueButton;
    public Button backButton;

    // The team index of each registered player, by player ID.
    public Dictionary<int, int> playerTeams { get; private set; }

    /// <summary>
    /// Per controller, whether the stick has been back inside the dead zone since its last move; a
    /// controller not yet in the table counts as clean.
    /// </summary>
    private Dictionary<ControllerID, bool> stickClean = new Dictionary<ControllerID, bool>();

    public override void OnActivate()
    {
        base.OnActivate();
        Initialize();
    }

    public void Initialize()
    {
        MultiplayerController multiplayer = Singleton<MultiplayerController>.instance;
        playerTeams = new Dictionary<int, int>();

        // Back from level select: the teams as they were registered.
        foreach (KeyValuePair<int, List<int>> team in multiplayer.teams)
        {
            // Players no longer registered, or on a team index beyond the groups shown, are not
            // restored and get dealt below.
            foreach (int playerID in team.Value)
            {
                if (multiplayer.registeredPlayers.ContainsKey(playerID) && team.Key < teamGroups.Count)
                    playerTeams[playerID] = team.Key;
            }
        }

        // Anyone else is spread over as many teams as the players fill, at least two.
        int teamCount = Mathf.Clamp(Mathf.CeilToInt(multiplayer.registeredPlayers.Count / (float)Mathf.Max(1, teamGroups[0].fullCount)), 2, teamGroups.Count);
        // teamCount above: for example, 7 players with a group 0 fullCount of 4 gives ceil(7/4)=2,
        // clamped to between 2 and the number of groups. Only group 0's fullCount is used, and
        // Max(1, …) avoids dividing by zero.
        int next = 0;
        foreach (int playerID in multiplayer.registeredPlayers.Keys)
        {
            if (playerTeams.ContainsKey(playerID))
                continue;

            for (int tries = 0; tries < teamGroups.Count; tries++)
            {
                // The first teamCount tries rotate through the starting teams from next; later
                // tries take the other teams in order. Example, teamCount 2, next 3: team 1, then
                // 0, then 2. If every team is full the player stays unplaced.
                int teamIndex = tries < teamCount ? (next + tries) % teamCount : tries;
                if (GetTeamCount(teamIndex) < teamGroups[teamIndex].fullCount)
                {
                    playerTeams[playerID] = teamIndex;
                    break;
                }
            }
            // Advanced for every unplaced player, even one that found no room, so the deal
            // rotates.
            next++;
        }

        RefreshTeamGroups();
    }

    public int GetTeamCount(int teamIndex)
    {
        int count = 0;
        foreach (int team in playerTeams.Values)
        {
            if (team == teamIndex)
                count++;
        }
        return count;
    }

    // Moves a player to the next team in that direction that has room; false if none has.
    public bool MovePlayer(int playerID, int direction)
    {
        if (!playerTeams.ContainsKey(playerID))
            return false;

        int current = playerTeams[playerID];
        // Steps stop one short of a full lap, so the player's own team is never retried.
        for (int step = 1; step < teamGroups.Count; step++)
        {
            // The double modulo keeps the index non-negative: from 0 going -1 with 4 groups, (-1 %
            // 4 + 4) % 4 = 3.
            int teamIndex = ((current + direction * step) % teamGroups.Count + teamGroups.Count) % teamGroups.Count;
            if (GetTeamCount(teamIndex) < teamGroups[teamIndex].fullCount)
            {
                playerTeams[playerID] = teamIndex;
                AudioController.instance.PlaySound(SoundEnum.MenuSelectionClickSmall, Vector3.zero, AudioGroupEnum.UI);
                RefreshTeamGroups();
                return true;
            }
        }
        return false;
    }

    // Two teams at least, and every player on one.
    public bool CanContinue()
    {
        // Any registered player without a team makes the count fall short and blocks continuing.
        if (playerTeams == null || playerTeams.Count < Singleton<MultiplayerController>.instance.registeredPlayers.Count)
            return false;

        int filledTeams = 0;
        for (int i = 0; i < teamGroups.Count; i++)
        {
            // Empty teams do not count; at least two teams must have someone.
            if (GetTeamCount(i) > 0)
                filledTeams++;
        }
        return filledTeams >= 2;
    }

    private void RefreshTeamGroups()
    {
        MultiplayerController multiplayer = Singleton<MultiplayerController>.instance;
        foreach (MegaTeamSelectTeamGroup group in teamGroups)
            group.Initialize();

        foreach (KeyValuePair<int, MultiplayerController.MultiplayerPlayerInfo> player in multiplayer.registeredPlayers)
        {
            if (playerTeams.ContainsKey(player.Key))
                teamGroups[playerTeams[player.Key]].AddPlayer(player.Value.playerControllerID, (int)player.Value.playerControllerID, player.Value.playerName);
        }

        // Refreshed after every change, so the button matches CanContinue.
        continueButton.interactable = CanContinue();
    }

    protected override void Update()
    {
        base.Update();
        if (!hasControl || playerTeams == null)
            return;

        // A player moves at most one team per frame, since each controller gives one direction per
        // frame.
        List<int> players = new List<int>(Singleton<MultiplayerController>.instance.registeredPlayers.Keys);
        foreach (int playerID in players)
        {
            int direction = GetPlayerDirection(Singleton<MultiplayerController>.instance.registeredPlayers[playerID].playerControllerID);
            if (direction != 0)
                MovePlayer(playerID, direction);
        }
    }

    private int GetPlayerDirection(ControllerID controllerID)
    {
        InputDevice input = Singleton<ControllerInputManager>.instance.GetInputInstance(controllerID);
        if (input == null)
            return 0;

        // Keyboard players use the device's left and right buttons; left wins when both are down.
        if (input is KeyboardDeviceInput)
        {
            KeyboardDeviceInput keyboard = (KeyboardDeviceInput)input;
            return keyboard.LeftButtonDown ? -1 : keyboard.RightButtonDown ? 1 : 0;
        }

        // A D-pad press moves once on the frame it goes down.
        if (input.DPadLeft.WasPressed)
            return -1;
        if (input.DPadRight.WasPressed)
            return 1;

        float x = input.LeftStick.X;
        bool clean = !stickClean.ContainsKey(controllerID) || stickClean[controllerID];
        // Inside the dead zone the stick becomes clean again and gives no move.
        if (Mathf.Abs(x) < ControllerInputInstance.controllerDeadZone)
        {
            stickClean[controllerID] = true;
            return 0;
        }
        // Between the dead zone and 0.5, or while not clean, nothing happens; so holding the stick
        // at 0.7 moves once, and moves again only after it has passed back through the dead zone.
        if (!clean || Mathf.Abs(x) < 0.5f)
            return 0;

        stickClean[controllerID] = false;
        return x > 0 ? 1 : -1;
    }

    public void ContinueButtonPressed()
    {
        if (!CanContinue())
            return;

        MultiplayerController multiplayer = Singleton<MultiplayerController>.instance;
        // The registered teams are rebuilt from playerTeams, not added to.
        multiplayer.ClearTeams();
        for (int teamIndex = 0; teamIndex < teamGroups.Count; teamIndex++)
        {
            List<int> team = new List<int>();
            foreach (int playerID in multiplayer.registeredPlayers.Keys)
            {
                if (playerTeams.ContainsKey(playerID) && playerTeams[playerID] == teamIndex)
                    team.Add(playerID);
            }
            // Empty teams are not registered.
            if (team.Count > 0)
                multiplayer.RegisterTeam(team);
        }

        Debug.Log("Registered " + multiplayer.teams.Count + " teams");
        Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.levelSelect);
    }

    public override void BackButtonPressed()
    {
        if (!hasControl)
            return;

        // The registered teams are cleared before going back.
        Singleton<MultiplayerController>.instance.ClearTeams();
        Singleton<MenuSystem>.instance.GoBackMenu();
    }

    public override Selectable GetSelectedButton()
    {
        // Falls back to the back button while continuing is not allowed.
        return continueButton.interactable ? continueButton : backButton;
    }
}
