/*
 * Runs a join screen for up to 16 local players, pairing each new controller with a
 * MegaMultiplayerListItem and registering finished names with MultiplayerController. Each frame,
 * Update checks for start requests from added players and routes back presses either to one
 * player's slot or to leaving the whole menu. It also moves the join prompt onto the next hidden
 * item when ControllerInputManager finds a new controller. After pairing changes,
 * ScrubThisMenuAndControllerInputManager cancels slots whose controller is unpaired or already
 * used by another slot. CheckStartButton decides when play may move on to team setup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using InControl;

public class MegaMultiplayerMenu : FullScreenMenu
{
    public Button startButton;
    public Button dummyButton;
    public Button backButton;
    public List<MegaMultiplayerListItem> listItems;

    /// <summary>
    /// Index in listItems of the slot showing the join prompt; a new controller takes this slot,
    /// and the prompt moves to the next hidden item.
    /// </summary>
    private int currentAttractor;

    /// <summary>
    /// Set while the leave confirmation panel is open, so repeated back presses do not open more
    /// panels.
    /// </summary>
    private bool waitingOnResponse;

    private bool lookingForPlayers = true;


    public override void OnActivate()
    {
        base.OnActivate();
        this.Initialize();
    }

    /// <summary>
    /// Hides every item, then shows registered players in slots 0, 1, 2 and onward until the first
    /// index with no player, which becomes the prompt slot. For example, players at 0 and 1 give
    /// two return-mode slots and the prompt at 2. If all 16 slots are registered, no prompt is
    /// shown.
    /// </summary>
    public void Initialize()
    {
        foreach (MegaMultiplayerListItem item in this.listItems)
            item.gameObject.SetActive(false);

        for (int i = 0; i < 16; i++)
        {
            if (MultiplayerController.instance.registeredPlayers.ContainsKey(i))
            {
                this.listItems[i].gameObject.SetActive(true);
                // The slot index is passed as the displayed controller number.
                this.listItems[i].SetToMenuReturnMode(MultiplayerController.instance.registeredPlayers[i].playerControllerID, i, MultiplayerController.instance.registeredPlayers[i].playerName);
            }
            else
            {
                this.listItems[i].gameObject.SetActive(true);
                this.listItems[i].SetToAttractMode();
                currentAttractor = i;
                break;
            }
        }
        this.lookingForPlayers = true;
        CheckStartButton();

        this.ScrubThisMenuAndControllerInputManager();

    }    

    /// <summary>
    /// Runs its checks in a fixed order: start requests, back from unpaired devices and Escape,
    /// back from paired devices, then new-controller detection. A scrub runs at the end if any of
    /// them changed pairings.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (!hasControl)
            return;

        //check for pressing A for players on the list that are newly added

        bool scrubThis = false;

        foreach(MegaMultiplayerListItem item in this.listItems)
        {
            if(item.gameObject.activeInHierarchy)
            {
                // Only slots outside name entry can request start, so a confirm press during entry
                // stays with the item's own Update. Returning after a successful start skips the
                // rest of the frame once the menu has switched.
                if (!item.enteringName)
                {
                    // The keyboard is checked by key codes, both the bound confirm key and Return,
                    // and only once a player is registered on it.
                    if (item.playerControllerID == ControllerID.KB && MultiplayerController.instance.GetPlayerInfoByControllerID(ControllerID.KB) != null)
                    {
                        if(Input.GetKeyDown(OptionsModel.instance.keyBindings[OptionsModel.BoundKeys.Lock_In_or_Confirm]))
                        {
                            StartButtonPressed();
                            if (CheckStartButton())
                                return;
                        }
                        if(Input.GetKeyDown(KeyCode.Return))
                        {
                            StartButtonPressed();
                            if (CheckStartButton())
                                return;
                        }
                    }
                    else if(ControllerInputManager.instance.playerControllerPairs != null && ControllerInputManager.instance.playerControllerPairs.ContainsKey(item.playerControllerID) && ControllerInputManager.instance.playerControllerPairs[item.playerControllerID].Action1.WasPressed)
                    {
                        StartButtonPressed();
                        if (CheckStartButton())
                            return;
                    }
                }
            }
        }


        // A back press from a device that has not joined counts as a request to leave the whole
        // menu.
        foreach (InputDevice device in InputManager.Devices)
        {
            if(device.Action2.WasPressed)
            {
                if(!ControllerInputManager.instance.playerControllerPairs.ContainsValue(device))
                {
                    this.GoBack(ControllerID.Any);
                    scrubThis = true;
                }
            }
        }

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(!ControllerInputManager.instance.playerControllerPairs.ContainsKey(ControllerID.KB))
            {
                this.GoBack(ControllerID.Any);
                scrubThis = true;
            }
        }

     
        // A paired device's back press is passed with its ID, so GoBack can send that player's
        // slot back to name entry instead of leaving.
        foreach(KeyValuePair<ControllerID, InputDevice> entry in ControllerInputManager.instance.playerControllerPairs)
        {
            if(entry.Value.GetType() == typeof(KeyboardDeviceInput))
            {
                if( (entry.Value as KeyboardDeviceInput).BButtonDown || (entry.Value as KeyboardDeviceInput).BackButtonDown)
                {
                    this.GoBack(entry.Key);
                    scrubThis = true;
                }
            }
            else
            {
                if(entry.Value.Action2.WasPressed)
                {
                    this.GoBack(entry.Key);
                    scrubThis = true;
                }               
            }
        }


        if(lookingForPlayers)
        {
            // ControllerID.Any means no new controller was found. A new controller takes the
            // current prompt slot in add mode, numbered (int)newID, and the prompt moves to the
            // first hidden item. If no item is hidden, nothing changes.
            ControllerID newID = ControllerInputManager.instance.LookForController();
            if(newID != ControllerID.Any)
            {
                for(int i = 0; i < listItems.Count; i++)
                {
                    if (listItems[i].gameObject.activeInHierarchy == false)
                    {
                        this.listItems[i].gameObject.SetActive(true);
                        this.listItems[i].SetToAttractMode();
                        this.listItems[currentAttractor].SetToAddMode(newID, (int)newID);
                        scrubThis = true;
                        currentAttractor = i;
                        break;
                    }
                }
            }
        }

        if(scrubThis)
        {
            this.ScrubThisMenuAndControllerInputManager();
        }

    }

    /// <summary>
    /// Calls ScrubControllerPairs first, then walks the active slots that are entering a name or
    /// added. A slot whose ID is no longer paired is cancelled; otherwise every later-checked slot
    /// with the same ID is cancelled, so slots 2 and 5 both on KB leave slot 2. PlayerNameCancelled
    /// calls back into this method, and each call hides one slot, so the recursion ends.
    /// </summary>
    private void ScrubThisMenuAndControllerInputManager()
    {

        ControllerInputManager.instance.ScrubControllerPairs();
        for (int i = 0; i < this.listItems.Count; i++)
        {
            if(this.listItems[i].gameObject.activeInHierarchy)
            {
                if(this.listItems[i].enteringName || this.listItems[i].added)
                {
                    if(!ControllerInputManager.instance.playerControllerPairs.ContainsKey(this.listItems[i].playerControllerID))
                    {
                        this.PlayerNameCancelled(this.listItems[i]);
                        continue;
                    }
                    for(int j = 0; j < this.listItems.Count; j++)
                    {
                        if (j == i)
                            continue;

                        if (listItems[j].gameObject.activeInHierarchy)
                        {
                            if (listItems[j].enteringName || listItems[j].added)
                            {
                                if (this.listItems[i].playerControllerID == this.listItems[j].playerControllerID)
                                {
                                    this.PlayerNameCancelled(this.listItems[j]);
                                }
                            }
                        }

                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Removing before adding replaces any earlier registration for this controller, so re-entering
    /// a name updates it instead of duplicating it. Trim drops the padding, so "BOB" plus nine
    /// spaces is stored as "BOB".
    /// </summary>
    public void PlayerNameEntered(MegaMultiplayerListItem item,string enteredName)
    {
        item.SetToAddedMode();
        MultiplayerController.instance.RemovePlayer(item.playerControllerID);
        MultiplayerController.instance.AddPlayer(enteredName.Trim(), item.playerControllerID);
        this.CheckStartButton();
    }

    /// <summary>
    /// Unpairs the controller, unregisters the player and hides the slot, then rescrubs and
    /// rechecks start because the slot list changed.
    /// </summary>
    public void PlayerNameCancelled(MegaMultiplayerListItem item)
    {

        ControllerInputManager.instance.playerControllerPairs.Remove(item.playerControllerID);
        MultiplayerController.instance.RemovePlayer(item.playerControllerID);
        item.SetToRemoved();
        item.gameObject.SetActive(false);
        
        this.ScrubThisMenuAndControllerInputManager();
        this.CheckStartButton();
    }

    /// <summary>
    /// Gives the base menu's back action no effect here; back presses go through Update and
    /// ActualBackButtonPressed instead.
    /// </summary>
    public override void BackButtonPressed()
    {
        if (!hasControl)
            return;

        
    }

    public void ActualBackButtonPressed()
    {
        this.GoBack(ControllerID.Any);
    }

    /// <summary>
    /// When a listed player presses back, an added slot returns to name entry, and a slot already
    /// entering a name is left as it is. Any other request, including ControllerID.Any, asks for
    /// confirmation if players or pairings exist. If none exist, it leaves at once, turning
    /// cooperative mode off and clearing pairings.
    /// </summary>
    public void GoBack(ControllerID requestingPlayer)
    {
        //if the player is on this list, return to add mode, otherwise ask to backout 

        if (requestingPlayer != ControllerID.Any)
        {
            foreach (MegaMultiplayerListItem item in this.listItems)
            {
                if (item.gameObject.activeInHierarchy)
                {
                    if (item.playerControllerID == requestingPlayer)
                    {
                        if (item.enteringName)
                        {
                            CheckStartButton();
                            return;
                        }
                        else
                        {
                            item.ReturnToAddMode();
                            CheckStartButton();
                            return;
                        }
                    }
                }
            }
        }

        Debug.Log("MPC contains " + MultiplayerController.instance.GetRegisteredPlayerCount() + " entries, CIM contains " + ControllerInputManager.instance.playerControllerPairs.Count);

        if (MultiplayerController.instance.GetRegisteredPlayerCount() > 0 || ControllerInputManager.instance.playerControllerPairs.Count > 0)
        {
            if(!waitingOnResponse)
            {
                MenuSystem.instance.CreateConfirmationPanel(
                    new System.Action<PopUpMenu>(GoBackConfirmed),
                    new System.Action<PopUpMenu>(GoBackCancelled),
                    LocalizationModel.instance.GetLocalizedString("Delete registered players and go back?"),
                    LocalizationModel.instance.GetLocalizedString("Yes"),
                    LocalizationModel.instance.GetLocalizedString("No"));

                waitingOnResponse = true;
            }
            
        }
        else
        {
            MultiplayerController.instance.SetCooperativeMode(false);
            ControllerInputManager.instance.ClearControllerPairs();
            MenuSystem.instance.GoBackMenu();
        }    
    }

    private void GoBackCancelled(PopUpMenu popUpMenu)
    {
        waitingOnResponse = false;
    }


    private void GoBackConfirmed(PopUpMenu popUpMenu)
    {

        Debug.Log("MPC contains " + MultiplayerController.instance.GetRegisteredPlayerCount() + " entries, CIM contains " + ControllerInputManager.instance.playerControllerPairs.Count);

        waitingOnResponse = false;
      

        // Unity cannot start a coroutine on an inactive object, so the teardown only runs while
        // this menu is active.
        if(gameObject.activeInHierarchy)
            StartCoroutine(GoBackHack());
    }

    /// <summary>
    /// Waits one frame after the panel callback, then leaves the menu and clears the registered
    /// players, controller pairings and cooperative mode.
    /// </summary>
    private IEnumerator GoBackHack()
    {
        yield return null;
        waitingOnResponse = false;
        Debug.Log("MPC contains " + MultiplayerController.instance.GetRegisteredPlayerCount() + " entries, CIM contains " + ControllerInputManager.instance.playerControllerPairs.Count);

        MenuSystem.instance.GoBackMenu();
        MultiplayerController.instance.ClearData();
        ControllerInputManager.instance.ClearControllerPairs();
        MultiplayerController.instance.SetCooperativeMode(false);
    }

    /// <summary>
    /// Allows start only with at least 4 registered players and every visible slot either added or
    /// showing the join prompt. For example, 4 added slots plus the prompt pass, but adding a fifth
    /// slot still entering a name fails. Focus goes to dummyButton either way, and Update uses the
    /// result to stop after a start.
    /// </summary>
    public bool CheckStartButton()
    {

        bool foundGood = true;
        if(MultiplayerController.instance.GetRegisteredPlayerCount() < 4)
        {
            foundGood = false;
        }

        if(foundGood)
        {
            foreach(MegaMultiplayerListItem item in listItems)
            {
                if(item.gameObject.activeInHierarchy)
                {
                    if(item.enteringName)
                    {
                        foundGood = false;
                    }

                    if(!item.added && !item.attracting)
                    {
                        foundGood = false;
                    }                
                }
            }
        }

        if(!foundGood)
        {
            this.startButton.interactable = false;
            MenuSystem.instance.activeEventSystem.SetSelectedGameObject(this.dummyButton.gameObject);
        }
        else
        {
            this.startButton.interactable = true;
            MenuSystem.instance.activeEventSystem.SetSelectedGameObject(this.dummyButton.gameObject);
        }

        return foundGood;
    }

    /// <summary>
    /// Scrubs first so stale pairings cannot pass the check, then gives MultiplayerController the
    /// IDs of the visible added slots before switching to team setup.
    /// </summary>
    public void StartButtonPressed()
    {
         //if we are ready to start the game, go to the team set up
        ScrubThisMenuAndControllerInputManager();
        if (CheckStartButton())
        {
            Debug.Log("Continue to team set up");

            List<ControllerID> activePlayerIDs = new List<ControllerID>();
            for (int i = 0; i < listItems.Count; i++)
            {
                if (listItems[i].gameObject.activeInHierarchy && listItems[i].added)
                {
                    activePlayerIDs.Add(listItems[i].playerControllerID);
                }
            }
            Singleton<MultiplayerController>.instance.ScrubAgainstControllers(activePlayerIDs);

            MenuSystem.instance.SwitchToMenu(FullScreenMenus.megaTeamSetup);
        }
    }

   
}
