/*
 * Per-player ready-up panel where a registered player cycles a team color and a hat before
 * pressing ready. Initialize must run first: it binds the panel to the player's controller, loads
 * the current color and hat from the given customization group and selects the ready button. Each
 * frame Update polls that controller, moving the selection along the buttons' navigation links,
 * cycling color or hat with left and right, and invoking the selected button on confirm. New
 * values come from the in-game UI base and are written back to the customization group, and once
 * ready no further changes are accepted.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.UI;

public class InGameReadyUp : MonoBehaviour {

    public Text playerNameText;
    public MultiButton readyButton;
    public Text readyButtonText;
    public MultiButton colorBackButton;
    public MultiButton colorForwardButton;
    public MultiButton colorButton;
    public Text colorText;

    public MultiButton hatBackButton;
    public MultiButton hatForwardButton;
    public MultiButton hatbutton;
    public Text hatText;

    /// <summary>
    /// Set by ReadyButtonPressed or MakeDummy; once true, the color and hat methods return early.
    /// </summary>
    public bool ready { get; protected set; }
    public TeamColor currentTeamColor { get; private set; }
    private int ownerPlayerID;
    private ControllerID controllerID;
    private HatID currentHatID;
    private LevelCustomizationGroup customizationGroup;
    /// <summary>
    /// Button that receives confirm and navigation input; null until Initialize, and Update does
    /// nothing while it is null.
    /// </summary>
    private MultiButton currentlySelected;
    /// <summary>
    /// Stick edge detector: cleared when a stick direction registers and set again only when the
    /// stick returns near center, so holding the stick moves one step.
    /// </summary>
    private bool inputClean = true;

    protected virtual void Awake()
    {
        ready = false;
    }

    /// <summary>
    /// Destroys all children and sets ready, so a dummy panel counts as ready without any input.
    /// </summary>
    public virtual void MakeDummy()
    {
        List<GameObject> toDestroy = new List<GameObject>();
        foreach(Transform child in transform)
        {
            toDestroy.Add(child.gameObject);
        }

        toDestroy.ForEach(child => Destroy(child));
        ready = true;
    }

    public virtual void Initialize(LevelCustomizationGroup customizationGroup, int playerID)
    {
        ownerPlayerID = playerID;
        // playerID indexes registeredPlayers and must be a valid index there.
        controllerID = Singleton<MultiplayerController>.instance.registeredPlayers[playerID].playerControllerID;
        playerNameText.text = Singleton<MultiplayerController>.instance.registeredPlayers[playerID].playerName;
        currentTeamColor = customizationGroup.GetCurrentSetting().teamColor;
        currentHatID = customizationGroup.GetCurrentSetting().hatID;
        hatText.text = Hat.GetHatName(currentHatID);
        colorText.text = currentTeamColor.ToString();
        // Starts with the ready button selected and all other buttons deselected, so no arrow
        // highlights carry over.
        currentlySelected = readyButton;
        currentlySelected.Select();
        hatbutton.Deselect();
        colorButton.Deselect();
        hatForwardButton.Deselect();
        colorForwardButton.Deselect();
        hatBackButton.Deselect();
        colorBackButton.Deselect();
        // The color and hat methods use customizationGroup, so they depend on Initialize having
        // run.
        this.customizationGroup = customizationGroup;
    }

    protected virtual void Update()
    {
        InputDevice input = GetInput();

        if (input == null || currentlySelected == null)
            return;

        // Confirm fires on Action1, or for keyboard input on its A or Start button, and invokes
        // whichever button is currently selected.
        if (input.Action1.WasPressed || ( input.GetType() == typeof(KeyboardDeviceInput) && ((KeyboardDeviceInput)input).AButtonDown ) || (input.GetType() == typeof(KeyboardDeviceInput) && ((KeyboardDeviceInput)input).StartButtonDown))
        {
            currentlySelected.onClick.Invoke();
        }

        bool up = false;
        bool down = false;
        bool right = false;
        bool left = false;

        // Squared magnitude under 0.04 means the stick is within 0.2 of center, which rearms stick
        // input.
        if (input.LeftStick.Vector.sqrMagnitude < 0.04f)
        {
            inputClean = true;
        }

        // A stick direction needs more than 0.25 on its axis and an armed stick; e.g. Y at 0.3
        // after centering gives one up step, then nothing until the stick comes back inside 0.2.
        up = input.LeftStick.Y > 0.25f && inputClean;
        down = input.LeftStick.Y < -0.25f && inputClean;
        right = input.LeftStick.X > 0.25f && inputClean;
        left = input.LeftStick.X < -0.25f && inputClean;

        if(up || down || left || right)
        {
            inputClean = false;
        }

        if (up || input.DPadUp.WasPressed || (input.GetType() == typeof(KeyboardDeviceInput) && ((KeyboardDeviceInput)input).UpButtonDown))
        {
            // selectOnUp must point at a MultiButton. Leaving the hat or color row clears its side
            // arrows, and entering one highlights them.
            MultiButton next = (MultiButton)currentlySelected.navigation.selectOnUp;
            currentlySelected.Deselect();
            if (currentlySelected.gameObject == hatbutton.gameObject)
            {
                hatForwardButton.Deselect();
                hatBackButton.Deselect();
            }
            else if (currentlySelected.gameObject == colorButton.gameObject)
            {
                colorForwardButton.Deselect();
                colorBackButton.Deselect();
            }

            currentlySelected = next;
            next.Select();
            if (currentlySelected.gameObject == hatbutton.gameObject)
            {
                hatForwardButton.Highlight();
                hatBackButton.Highlight();
            }
            else if (currentlySelected.gameObject == colorButton.gameObject)
            {
                colorForwardButton.Highlight();
                colorBackButton.Highlight();
            }
        }

        if (down || input.DPadDown.WasPressed || ( input.GetType() == typeof(KeyboardDeviceInput) && ((KeyboardDeviceInput)input).DownButtonDown ))
        {
            // Mirrors the up branch using selectOnDown.
            MultiButton next = (MultiButton)currentlySelected.navigation.selectOnDown;
            currentlySelected.Deselect();

            if (currentlySelected.gameObject == hatbutton.gameObject)
            {
                hatForwardButton.Deselect();
                hatBackButton.Deselect();
            }
            else if (currentlySelected.gameObject == colorButton.gameObject)
            {
                colorForwardButton.Deselect();
                colorBackButton.Deselect();
            }
            currentlySelected = next;
            next.Select();

            if (currentlySelected.gameObject == hatbutton.gameObject)
            {
                hatForwardButton.Highlight();
                hatBackButton.Highlight();
            }
            else if (currentlySelected.gameObject == colorButton.gameObject)
            {
                colorForwardButton.Highlight();
                colorBackButton.Highlight();
            }
        }

        // Left and right act only on the hat or color row; each step also pulses the matching
        // arrow and plays a click.
        if (left || input.DPadLeft.WasPressed || (input.GetType() == typeof(KeyboardDeviceInput) && ((KeyboardDeviceInput)input).LeftButtonDown))
        {
            if(currentlySelected.gameObject == hatbutton.gameObject)
            {
                BackHat();
                StartCoroutine(hatBackButton.PulsePressed());
                AudioController.instance.PlaySound(SoundEnum.MenuSelectionClickSmall, Vector3.zero, AudioGroupEnum.UI);
            }

            if (currentlySelected.gameObject == colorButton.gameObject)
            {
                BackTeamColor();
                StartCoroutine(colorBackButton.PulsePressed());
                AudioController.instance.PlaySound(SoundEnum.MenuSelectionClickSmall, Vector3.zero, AudioGroupEnum.UI);
            }
        }

        if (right || input.DPadRight.WasPressed || (input.GetType() == typeof(KeyboardDeviceInput) && ((KeyboardDeviceInput)input).RightButtonDown))
        {
            if(currentlySelected.gameObject == hatbutton.gameObject)
            {
                ForwardHat();
                StartCoroutine(hatForwardButton.PulsePressed());
                AudioController.instance.PlaySound(SoundEnum.MenuSelectionClickSmall, Vector3.zero, AudioGroupEnum.UI);
            }

            if (currentlySelected.gameObject == colorButton.gameObject)
            {
                ForwardTeamColor();
                StartCoroutine(colorForwardButton.PulsePressed());
                AudioController.instance.PlaySound(SoundEnum.MenuSelectionClickSmall, Vector3.zero, AudioGroupEnum.UI);
            }
        }
    }

    public virtual void ForwardTeamColor()
    {
        if (ready)
            return;

        // The next color comes from the in-game UI base, is written to the group and is shown by
        // its enum name.
        currentTeamColor = Singleton<MenuSystem>.instance.GetInGameUIBase().GetNextTeamColor(currentTeamColor);
        customizationGroup.ChangeTeamColor(currentTeamColor);
        colorText.text = currentTeamColor.ToString();
    }

    public virtual void BackTeamColor()
    {
        if (ready)
            return;

        currentTeamColor = Singleton<MenuSystem>.instance.GetInGameUIBase().GetPrevTeamColor(currentTeamColor);
        customizationGroup.ChangeTeamColor(currentTeamColor);
        colorText.text = currentTeamColor.ToString();
    }

    public virtual void ForwardHat()
    {
        if (ready)
            return;

        // Hat cycling also passes this player's controllerID along with the current hat.
        currentHatID = Singleton<MenuSystem>.instance.GetInGameUIBase().GetNextHatID(currentHatID, controllerID);
        customizationGroup.changeHatID(currentHatID);

        hatText.text = Hat.GetHatName(currentHatID);
    }

    public virtual void BackHat()
    {
        if (ready)
            return;

        currentHatID = Singleton<MenuSystem>.instance.GetInGameUIBase().GetPrevHatID(currentHatID, controllerID);
        customizationGroup.changeHatID(currentHatID);

        hatText.text = Hat.GetHatName(currentHatID);
    }

    /// <summary>
    /// Marks ready and disables every button in the panel; nothing here re-enables them or clears
    /// ready.
    /// </summary>
    public virtual void ReadyButtonPressed()
    {
        readyButtonText.text = "Ready!";
        readyButton.interactable = false;
        hatbutton.interactable = false;
        hatBackButton.interactable = false;
        hatForwardButton.interactable = false;
        colorButton.interactable = false;
        colorBackButton.interactable = false;
        colorForwardButton.interactable = false;
        ready = true;
    }

    /// <summary>
    /// Update skips the whole frame when this returns null.
    /// </summary>
    protected virtual InputDevice GetInput()
    {
        InputDevice input;
        if (controllerID == ControllerID.Any)
            input = Singleton<ControllerInputManager>.instance.GetInputInstance(ControllerID.Any);
        else
            input = Singleton<ControllerInputManager>.instance.GetInputInstance(controllerID);

        return input;
    }

    public virtual void SetScale(float scale)
    {
        // Uniform x and y scale with z kept at 1, applied to every child except the player name
        // text; e.g. scale 0.5 gives (0.5, 0.5, 1).
        Vector3 scaleVec = scale * Vector3.one;
        scaleVec.z = 1;

        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i) == playerNameText.transform)
                continue;

            transform.GetChild(i).localScale = scaleVec;
        }
    }
}
