/*
 * Lays per-view UI over split-screen cameras. Initialize makes one InGameUI per view (teams in
 * co-op mode, otherwise registered players). CreateReadyUpMenus rebuilds the ready-up menus,
 * grouped by team when camera rects are given and under group 0 otherwise. Each piece is anchored
 * to a viewport-fraction rect from GetViewRect or a camera rect, and scaled by the square root of
 * that rect's area. The Toggle methods need their dictionaries filled first. The Step helpers
 * cycle team colors and unlocked hats with wrap-around.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The in-level UI: an InGameUI per split-screen view (a player, or a team in co-op) and, while readying up,
// an InGameReadyUp per player, each laid over its camera's part of the screen.
public class InGameUIBase : MonoBehaviour
{
    /// <summary>
    /// Both prefabs need a RectTransform on their root, because PlaceInView anchors through it.
    /// </summary>
    public GameObject inGameUIPrefab;
    public GameObject inGameReadyUpPrefab;
    public RectTransform inGameUIParent;
    public RectTransform readyUpParent;

    /// <summary>
    /// Keyed by view index, from 0 to the view count minus one. The dictionary stays null until
    /// Initialize runs, so ToggleInGameUIs needs Initialize first.
    /// </summary>
    public Dictionary<int, InGameUI> activeUIs { get; private set; }
    /// <summary>
    /// The outer key is the team index (only 0 without co-op cameras). The inner key is the
    /// player's position within that team.
    /// </summary>
    public Dictionary<int, Dictionary<int, InGameReadyUp>> activeReadyMenus { get; private set; }

    public IEnumerator Initialize(LevelDefinition levelDefinition)
    {
        activeUIs = new Dictionary<int, InGameUI>();
        activeReadyMenus = new Dictionary<int, Dictionary<int, InGameReadyUp>>();

        MultiplayerController multiplayer = Singleton<MultiplayerController>.instance;
        int viewCount = multiplayer.isCooperativeMode ? multiplayer.teams.Count : multiplayer.GetRegisteredPlayerCount();
        // A missing definition or god list gives every UI an empty god list.
        List<GameObject> gods = levelDefinition != null && levelDefinition.godAnimationPrefabs != null ? levelDefinition.godAnimationPrefabs : new List<GameObject>();

        for (int i = 0; i < viewCount; i++)
        {
            Rect view = GetViewRect(viewCount, i);
            InGameUI ui = Instantiate(inGameUIPrefab).GetComponent<InGameUI>();
            PlaceInView(ui.gameObject, inGameUIParent, view);
            // The scale is the square root of the view's area: a half-screen view gives about
            // 0.707, and a quarter gives 0.5.
            ui.SetScale(GetViewScale(view));
            ui.InitializeGods(gods);
            activeUIs.Add(i, ui);
        }
        // Every UI is created before the coroutine's only yield.
        yield return null;
    }

    public IEnumerator CreateReadyUpMenus(Dictionary<int, GameCamera> coopCameras)
    {
        // This destroys any earlier menus and creates the dictionary if needed, so the method can
        // run before Initialize.
        ClearReadyUpMenus();

        MultiplayerController multiplayer = Singleton<MultiplayerController>.instance;
        if (coopCameras != null)
        {
            for (int teamID = 0; teamID < multiplayer.teams.Count; teamID++)
            {
                activeReadyMenus.Add(teamID, new Dictionary<int, InGameReadyUp>());
                for (int i = 0; i < multiplayer.teams[teamID].Count; i++)
                {
                    int playerID = multiplayer.teams[teamID][i];
                    // The player's own camera rect is used when one is given; otherwise the team's
                    // share of the screen is used.
                    Rect view = coopCameras.ContainsKey(playerID) ? coopCameras[playerID].camera.rect : GetViewRect(multiplayer.teams.Count, teamID);
                    activeReadyMenus[teamID].Add(i, CreateReadyUpMenu(view));
                }
            }
        }
        else
        {
            // Without co-op cameras, all players share group 0, each in its own view.
            int playerCount = multiplayer.GetRegisteredPlayerCount();
            activeReadyMenus.Add(0, new Dictionary<int, InGameReadyUp>());
            for (int i = 0; i < playerCount; i++)
            {
                activeReadyMenus[0].Add(i, CreateReadyUpMenu(GetViewRect(playerCount, i)));
            }
        }
        yield return null;
    }

    public void ToggleInGameUIs(bool toggled)
    {
        foreach (InGameUI ui in activeUIs.Values)
        {
            if (ui != null)
            {
                ui.gameObject.SetActive(toggled);
            }
        }
    }

    public void ToggleReadyUIs(bool toggled)
    {
        foreach (Dictionary<int, InGameReadyUp> team in activeReadyMenus.Values)
        {
            foreach (InGameReadyUp readyMenu in team.Values)
            {
                if (readyMenu != null)
                {
                    readyMenu.gameObject.SetActive(toggled);
                }
            }
        }
    }

    public TeamColor GetNextTeamColor(TeamColor current)
    {
        return StepTeamColor(current, 1);
    }

    public TeamColor GetPrevTeamColor(TeamColor current)
    {
        return StepTeamColor(current, -1);
    }

    public HatID GetNextHatID(HatID current, ControllerID controllerID)
    {
        return StepHatID(current, 1);
    }

    public HatID GetPrevHatID(HatID current, ControllerID controllerID)
    {
        return StepHatID(current, -1);
    }

    private InGameReadyUp CreateReadyUpMenu(Rect view)
    {
        InGameReadyUp readyMenu = Instantiate(inGameReadyUpPrefab).GetComponent<InGameReadyUp>();
        PlaceInView(readyMenu.gameObject, readyUpParent, view);
        readyMenu.SetScale(GetViewScale(view));
        return readyMenu;
    }

    private void ClearReadyUpMenus()
    {
        if (activeReadyMenus == null)
        {
            activeReadyMenus = new Dictionary<int, Dictionary<int, InGameReadyUp>>();
        }
        foreach (Dictionary<int, InGameReadyUp> team in activeReadyMenus.Values)
        {
            foreach (InGameReadyUp readyMenu in team.Values)
            {
                if (readyMenu != null)
                {
                    Destroy(readyMenu.gameObject);
                }
            }
        }
        activeReadyMenus.Clear();
    }

    private void PlaceInView(GameObject go, RectTransform parent, Rect view)
    {
        // With no parent assigned, the UI goes under this object.
        go.transform.SetParent(parent != null ? parent : transform, false);
        RectTransform rectTransform = go.GetComponent<RectTransform>();
        // Anchors and viewport rects both have their origin at the bottom left, so a camera rect
        // maps straight onto anchors. Zero offsets make the UI fill the view exactly.
        rectTransform.anchorMin = new Vector2(view.xMin, view.yMin);
        rectTransform.anchorMax = new Vector2(view.xMax, view.yMax);
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
    }

    private static float GetViewScale(Rect view)
    {
        return Mathf.Sqrt(view.width * view.height);
    }

    // The screen split of GameController's cameras: one view whole, two side by side, three or four in quarters.
    private static Rect GetViewRect(int viewCount, int index)
    {
        // Zero or one view both get the whole screen.
        if (viewCount <= 1)
        {
            return new Rect(0f, 0f, 1f, 1f);
        }
        if (viewCount == 2)
        {
            // Index 0 takes the left half, and any other index takes the right half.
            return new Rect(index == 0 ? 0f : 0.5f, 0f, 0.5f, 1f);
        }
        // The quarters go top-left, top-right, bottom-left, bottom-right. With three views the
        // bottom-right stays empty, and index 5 would wrap to top-right.
        switch (index % 4)
        {
            case 0:
                return new Rect(0f, 0.5f, 0.5f, 0.5f);
            case 1:
                return new Rect(0.5f, 0.5f, 0.5f, 0.5f);
            case 2:
                return new Rect(0f, 0f, 0.5f, 0.5f);
            default:
                return new Rect(0.5f, 0f, 0.5f, 0.5f);
        }
    }

    private static TeamColor StepTeamColor(TeamColor current, int step)
    {
        // Enum.GetValues lists colors in ascending value order. Adding the length keeps a −1 step
        // from index 0 positive, so it wraps to the last color. An unknown color gives the first.
        TeamColor[] colors = (TeamColor[])Enum.GetValues(typeof(TeamColor));
        int index = Array.IndexOf(colors, current);
        if (index < 0)
        {
            return colors[0];
        }
        return colors[(index + step + colors.Length) % colors.Length];
    }

    // The hats in the catalogue's order, skipping the locked ones; the current hat if no other is open.
    private static HatID StepHatID(HatID current, int step)
    {
        List<HatID> hats = new List<HatID>(Singleton<HatModel>.instance.allHatInfo.Keys);
        int index = hats.IndexOf(current);
        if (index < 0)
        {
            // For an unknown hat, starting at −1 makes a forward step land on the first hat.
            // Starting at 0 makes a backward step land on the last.
            index = step > 0 ? -1 : 0;
        }
        // At most one full lap is tried, so the current hat's own slot is checked last. An empty
        // catalogue skips the loop and returns current.
        for (int i = 0; i < hats.Count; i++)
        {
            index = (index + step + hats.Count) % hats.Count;
            if (Singleton<HatModel>.instance.allHatInfo[hats[index]].IsUnlocked())
            {
                return hats[index];
            }
        }
        return current;
    }
}
