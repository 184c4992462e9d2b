using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerMenu : FullScreenMenu
{
    //multiplayer menu
    public Text titleText;
    public Button addButton;
    public Button startButton;
    public Button backButton;
    public Sprite keyboardIcon;
    public Sprite controller0Icon;
    public Sprite controller1Icon;
    public Sprite controller2Icon;
    public Sprite controller3Icon;
    public Sprite controller4Icon;
    public List<MenuItemTextPair> registeredPlayerList;

    protected override void Start()
    {
        base.Start();

        //If there is only 1 player, then we are in single player mode
        if (Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() < 2)
        {
            //so we clear all registered player instances
            Singleton<MultiplayerController>.instance.ClearData();
        }

        //we update the multiplayer menu, for if we are reloading after backing out of the add participant menu,
        //or if there were 0 participants for some reason
        RefreshMutliplayerMenu();
    }

    public override void OnActivate()
    {
        base.OnActivate();

        titleText.text = (Singleton<MultiplayerController>.instance.isCooperativeMode) ? "Co-op Set Up" : "Versus Set Up";
    }

    public override UnityEngine.UI.Selectable GetSelectedButton()
    {
        if (Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() < 4)
        {
            return (addButton);
        }
        return (startButton);
    }

    public void GoToLevelSelect()
    {
        if (!hasControl)
        {
            return;
        }

        //make sure there is a default team
        Singleton<MultiplayerController>.instance.CheckAndCreateDefaultTeam();

        //then we continue to the level select
        Singleton<MenuSystem>.instance.SwitchToMenu(FullScreenMenus.levelSelect);
    }

    public void AddPlayer()
    {
        if (!hasControl)
        {
            return;
        }

        Singleton<MenuSystem>.instance.CreateAddPlayerPanel(); 
    }

    public override void BackButtonPressed()
    {
        if (!hasControl)
        {
            return;
        }

        if (Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() > 0)
        {
            Singleton<MenuSystem>.instance.CreateConfirmationPanel(GoBackConfirmed, null, Singleton<LocalizationModel>.instance.GetLocalizedString("Delete registered players and go back?"), Singleton<LocalizationModel>.instance.GetLocalizedString("Yes"), Singleton<LocalizationModel>.instance.GetLocalizedString("No"));
        }
        else
        {
            Singleton<MultiplayerController>.instance.SetCooperativeMode(false);

            Singleton<MenuSystem>.instance.GoBackMenu();
        }
    }

    void GoBackConfirmed(PopUpMenu popUpMenu)
    {
        StartCoroutine(GoBackHack());
    }

    //some ui nonsense to get past redlining by waiting a frame before going back
    IEnumerator GoBackHack()
    {
        yield return null;

        //set flag
        Singleton<MultiplayerController>.instance.SetCooperativeMode(false);

        Singleton<MenuSystem>.instance.GoBackMenu();

        //reset the multiplayer controller
        Singleton<MultiplayerController>.instance.ClearData();
        //reset registered controller pairs
        Singleton<ControllerInputManager>.instance.ClearControllerPairs();
        //refresh the multiplayer menu with the new information
        RefreshMutliplayerMenu();

        yield break;
    }

    public void RefreshMutliplayerMenu()
    {
        //if no registered players, disable start button and enable add button
        if (Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() <= 1)
        {
            startButton.interactable = false;
            addButton.interactable = true;

            Navigation addButtonNavigationState = addButton.navigation;
            Navigation startButtonNavigationState = startButton.navigation;
            Navigation backButtonNavigationState = backButton.navigation;

            //we cannot move to the start button when there aren't enought players!
            addButtonNavigationState.selectOnUp = backButton;
            addButtonNavigationState.selectOnDown = backButton;

            startButtonNavigationState.selectOnUp = null;
            startButtonNavigationState.selectOnDown = null;

            backButtonNavigationState.selectOnUp = addButton;
            backButtonNavigationState.selectOnDown = addButton;

            addButton.navigation = addButtonNavigationState;
            startButton.navigation = startButtonNavigationState;
            backButton.navigation = backButtonNavigationState;
        }
        //if max registered players, disable add button and enable start button
        else if (Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount() == 4)
        {
            addButton.interactable = false;
            startButton.interactable = true;

            Navigation addButtonNavigationState = addButton.navigation;
            Navigation startButtonNavigationState = startButton.navigation;
            Navigation backButtonNavigationState = backButton.navigation;

            //we cannot move to the add button when we cannot add another player!
            addButtonNavigationState.selectOnUp = null;
            addButtonNavigationState.selectOnDown = null;

            startButtonNavigationState.selectOnUp = backButton;
            startButtonNavigationState.selectOnDown = backButton;

            backButtonNavigationState.selectOnUp = startButton;
            backButtonNavigationState.selectOnDown = startButton;

            addButton.navigation = addButtonNavigationState;
            startButton.navigation = startButtonNavigationState;
            backButton.navigation = backButtonNavigationState;
        }
        //if some players, both enabled
        else
        {
            addButton.interactable = true;
            startButton.interactable = true;

            Navigation addButtonNavigationState = addButton.navigation;
            Navigation startButtonNavigationState = startButton.navigation;
            Navigation backButtonNavigationState = backButton.navigation;

            addButtonNavigationState.selectOnUp = backButton;
            addButtonNavigationState.selectOnDown = startButton;

            startButtonNavigationState.selectOnUp = addButton;
            startButtonNavigationState.selectOnDown = backButton;

            backButtonNavigationState.selectOnUp = startButton;
            backButtonNavigationState.selectOnDown = addButton;

            addButton.navigation = addButtonNavigationState;
            startButton.navigation = startButtonNavigationState;
            backButton.navigation = backButtonNavigationState;
        }


        //populate our list with the registered participants display information
        for (int i = 0; i < registeredPlayerList.Count; i++)
        {
            //if we don't have any more participants to register, disable the text object
            if (i >= Singleton<MultiplayerController>.instance.GetRegisteredPlayerCount())
            {
                registeredPlayerList[i].gameObject.SetActive(false);
            }
            else
            {
                registeredPlayerList[i].gameObject.SetActive(true);
                registeredPlayerList[i].text.text = Singleton<MultiplayerController>.instance.registeredPlayers[i].playerName;

                //and the participants icon
                ControllerID controller = Singleton<MultiplayerController>.instance.registeredPlayers[i].playerControllerID;

                if (controller == ControllerID.KEYBOARD)
                {
                    registeredPlayerList[i].image.sprite = keyboardIcon;
                }
                else if (controller == ControllerID.P1)
                {
                    registeredPlayerList[i].image.sprite = controller1Icon;
                }
                else if (controller == ControllerID.P2)
                {
                    registeredPlayerList[i].image.sprite = controller2Icon;
                }
                else if (controller == ControllerID.P3)
                {
                    registeredPlayerList[i].image.sprite = controller3Icon;
                }
                else if (controller == ControllerID.P4)
                {
                    registeredPlayerList[i].image.sprite = controller4Icon;
                }
                else
                {
                    registeredPlayerList[i].image.sprite = controller0Icon;
                }
            }
        }

    }
}
