/*
 * Turns keyboard state into controller-style input. Each Update call reads Unity's Input class,
 * using key codes from the OptionsModel singleton's keyBindings for movement and confirm and fixed
 * keys for the other buttons, and stores the results in read-only properties. The left stick comes
 * from the left key group, while the right stick and d-pad share one vector from the right key
 * group. Four direction buttons are derived from that vector, with edge detection against the
 * previous Update. CheckStartButtons reads the keyboard directly and does not depend on Update.
 */
using InControl;
using UnityEngine;

public class KeyboardDeviceInput : InputDevice
{
	/// <summary>
	/// Threshold a right-group axis must pass to count as a direction button; key-built axes are
	/// only -1, 0 or 1, so any held key passes it.
	/// </summary>
	public const float controllerDeadZone = 0.2f;

    public Vector2 leftStick { get; private set; }
    public Vector2 rightStick { get; private set; }
    public Vector2 dPad { get; private set; }

    public bool AButtonPressed { get; private set; }
    public bool AButtonUp { get; private set; }
    public bool AButtonDown { get; private set; }

    public bool BButtonPressed { get; private set; }
    public bool BButtonUp { get; private set; }
    public bool BButtonDown { get; private set; }

    public bool StartButtonPressed { get; private set; }
    public bool StartButtonUp { get; private set; }
    public bool StartButtonDown { get; private set; }

    public bool BackButtonPressed { get; private set; }
    public bool BackButtonUp { get; private set; }
    public bool BackButtonDown { get; private set; }

    public bool UpButtonPressed { get; private set; }
    public bool UpButtonUp { get; private set; }
    public bool UpButtonDown { get; private set; }

    public bool DownButtonPressed { get; private set; }
    public bool DownButtonUp { get; private set; }
    public bool DownButtonDown { get; private set; }

    public bool RightButtonPressed { get; private set; }
    public bool RightButtonUp { get; private set; }
    public bool RightButtonDown { get; private set; }

    public bool LeftButtonPressed { get; private set; }
    public bool LeftButtonUp { get; private set; }
    public bool LeftButtonDown { get; private set; }

    /// <summary>
    /// Set by Update from the face buttons and both sticks; the direction button flags need no
    /// separate check because they come from the same vector as rightStick.
    /// </summary>
    public bool HasInputThisFrame { get; private set; }
    public bool WasAddedThisFrame { get; private set; }

    /// <summary>
    /// Resets the sticks and the A, B, Start and Back flags; the direction flags and
    /// HasInputThisFrame keep their current values.
    /// </summary>
    public void Start()
    {
        leftStick = Vector2.zero;
        rightStick = Vector2.zero;
        dPad = Vector2.zero;

        AButtonPressed = false;
        AButtonUp = false;
        AButtonDown = false;

        BButtonPressed = false;
        BButtonUp = false;
        BButtonDown = false;

        StartButtonPressed = false;
        StartButtonUp = false;
        StartButtonDown = false;

        BackButtonPressed = false;
        BackButtonUp = false;
        BackButtonDown = false;
    }

    public void Update()
    {
        // Each axis checks the negative key first, so holding Left and Right together gives x = -1
        // and holding Down and Up gives y = -1.
        leftStick = new Vector2()
        {
            x = Input.GetKey(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Left_Group_Move_Left]) ? -1 :
                Input.GetKey(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Left_Group_Move_Right]) ? 1 :
                0,

            y = Input.GetKey(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Left_Group_Move_Down]) ? -1 :
                Input.GetKey(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Left_Group_Move_Up]) ? 1 :
                0
        };

        Vector2 right = new Vector2()
        {
            x = Input.GetKey(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Right_Group_Move_Left]) ? -1 :
                Input.GetKey(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Right_Group_Move_Right]) ? 1 :
                0,

            y = Input.GetKey(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Right_Group_Move_Down]) ? -1 :
                Input.GetKey(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Right_Group_Move_Up]) ? 1 :
                0
        };

        // The right key group drives both rightStick and dPad, so after Update they always hold
        // equal values.
        rightStick = right;
        dPad = right;

        AButtonPressed = Input.GetKey(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Lock_In_or_Confirm]);
        AButtonUp = Input.GetKeyUp(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Lock_In_or_Confirm]);
        AButtonDown = Input.GetKeyDown(Singleton<OptionsModel>.instance.keyBindings[OptionsModel.BoundKeys.Lock_In_or_Confirm]);

        // Only A uses a bound key; B, Start and Back are fixed to Left Shift, Return and Escape.
        BButtonPressed = Input.GetKey(KeyCode.LeftShift);
        BButtonUp = Input.GetKeyUp(KeyCode.LeftShift);
        BButtonDown = Input.GetKeyDown(KeyCode.LeftShift);

        StartButtonPressed = Input.GetKey(KeyCode.Return);
        StartButtonUp = Input.GetKeyUp(KeyCode.Return);
        StartButtonDown = Input.GetKeyDown(KeyCode.Return);

        BackButtonPressed = Input.GetKey(KeyCode.Escape);
        BackButtonUp = Input.GetKeyUp(KeyCode.Escape);
        BackButtonDown = Input.GetKeyDown(KeyCode.Escape);

        // Down and Up are edges against the Pressed value left by the previous Update, so the
        // Pressed assignment must come last; e.g. newly holding the right group's up key gives y =
        // 1 > 0.2, so UpButtonDown is true for this call and false on the next while the key stays
        // held.
        bool isPressingUp = right.y > controllerDeadZone;
        UpButtonDown = isPressingUp && !UpButtonPressed;
        UpButtonUp = !isPressingUp && UpButtonPressed;
        UpButtonPressed = isPressingUp;

        bool isPressingDown = right.y < -controllerDeadZone;
        DownButtonDown = isPressingDown && !DownButtonPressed;
        DownButtonUp = !isPressingDown && DownButtonPressed;
        DownButtonPressed = isPressingDown;

        bool isPressingRight = right.x > controllerDeadZone;
        RightButtonDown = isPressingRight && !RightButtonPressed;
        RightButtonUp = !isPressingRight && RightButtonPressed;
        RightButtonPressed = isPressingRight;

        bool isPressingLeft = right.x < -controllerDeadZone;
        LeftButtonDown = isPressingLeft && !LeftButtonPressed;
        LeftButtonUp = !isPressingLeft && LeftButtonPressed;
        LeftButtonPressed = isPressingLeft;

        // Any held movement key makes a stick's sqrMagnitude at least 1, so it counts as input.
        if (AButtonDown || AButtonPressed || AButtonUp ||
            BButtonDown || BButtonPressed || BButtonUp ||
            StartButtonPressed || StartButtonUp || StartButtonDown ||
            BackButtonPressed || BackButtonUp || BackButtonDown ||
            leftStick.sqrMagnitude > 0 || rightStick.sqrMagnitude > 0)
        {
            HasInputThisFrame = true;
        }
        else
        {
            HasInputThisFrame = false;
        }
    }

    /// <summary>
    /// Reads Unity's input directly, so it reports Return or Space pressed this frame whether or
    /// not Update has run.
    /// </summary>
    public bool CheckStartButtons()
    {
        return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space);
    }
}
