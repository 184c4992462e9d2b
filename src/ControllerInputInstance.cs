/*
 * Polls Unity's legacy Input manager once per frame for one controller and caches stick vectors,
 * button states and derived left-stick directions in read-only properties. Input axis and button
 * names are built by appending a control name to the controller ID's enum name. Update must run
 * once per frame before the properties are read, because the direction edge flags are computed
 * against the previous call's values. CheckStartButtons queries Input directly and does not depend
 * on Update.
 */
using InControl;
using UnityEngine;

public class ControllerInputInstance
{
    /// <summary>
    /// Guards Update and CheckStartButtons; the constructor calls Initialize, so it is true for
    /// every constructed instance.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Applies only to the four directional flags; the stick vectors and HasInputThisFrame use raw
    /// axis values.
    /// </summary>
    public const float controllerDeadZone = 0.2f;

    public ControllerInputInstance(ControllerID controllerID)
    {
        this.Initialize(controllerID);
    }

    public ControllerID controllerID { get; private set; }

    public Vector2 leftStick { get; private set; }

    public Vector2 rightStick { get; private set; }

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

    public bool HasInputThisFrame { get; private set; }

    public bool WasAddedThisFrame { get; private set; }

    /// <summary>
    /// Resets the sticks and the A, B, Start and Back flags, but leaves the Up, Down, Left and
    /// Right flags unchanged.
    /// </summary>
    public void Initialize(ControllerID controllerID)
    {
        this.controllerID = controllerID;
        this.leftStick = Vector2.zero;
        this.rightStick = Vector2.zero;
        this.AButtonPressed = false;
        this.AButtonUp = false;
        this.AButtonDown = false;
        this.BButtonPressed = false;
        this.BButtonUp = false;
        this.BButtonDown = false;
        this.StartButtonPressed = false;
        this.StartButtonUp = false;
        this.StartButtonDown = false;
        this.BackButtonPressed = false;
        this.BackButtonUp = false;
        this.BackButtonDown = false;
        this.initialized = true;
    }

    public void Update()
    {
        // For ControllerID.Any nothing is polled, so every property keeps its last value.
        if (this.initialized && controllerID != ControllerID.Any)
        {
            // The name is the enum value's name plus the suffix, so each controller needs matching
            // entries in the Input manager.
            this.leftStick = new Vector2(Input.GetAxis(controllerID + "LeftStickHorizontal"), Input.GetAxis(controllerID + "LeftStickVertical"));
            this.rightStick = new Vector2(Input.GetAxis(controllerID + "RightStickHorizontal"), Input.GetAxis(controllerID + "RightStickVertical"));
            this.AButtonPressed = Input.GetButton(controllerID + "A");
            this.AButtonUp = Input.GetButtonUp(controllerID + "A");
            this.AButtonDown = Input.GetButtonDown(controllerID + "A");
            this.BButtonPressed = Input.GetButton(controllerID + "B");
            this.BButtonUp = Input.GetButtonUp(controllerID + "B");
            this.BButtonDown = Input.GetButtonDown(controllerID + "B");
            this.StartButtonPressed = Input.GetButton(controllerID + "Start");
            this.StartButtonUp = Input.GetButtonUp(controllerID + "Start");
            this.StartButtonDown = Input.GetButtonDown(controllerID + "Start");
            this.BackButtonPressed = Input.GetButton(controllerID + "Back");
            this.BackButtonUp = Input.GetButtonUp(controllerID + "Back");
            this.BackButtonDown = Input.GetButtonDown(controllerID + "Back");
            // A stick tilt is turned into a virtual button. For example, y = 0.5 exceeds 0.2 and
            // counts as pressed, while y = 0.15 does not.
            var tempUpPressed = this.leftStick.y > controllerDeadZone;
            // Down and Up are computed before Pressed is overwritten, because they compare against
            // the previous call's Pressed value. A second Update in the same frame would therefore
            // clear a Down that had just been set.
            this.UpButtonDown = tempUpPressed && !this.UpButtonPressed;
            this.UpButtonUp = !tempUpPressed && this.UpButtonPressed;
            this.UpButtonPressed = tempUpPressed;

            // Uses the same pattern as Up, with the threshold mirrored to -0.2.
            var tempDownPressed = this.leftStick.y < -controllerDeadZone;
            this.DownButtonDown = tempDownPressed && !this.DownButtonPressed;
            this.DownButtonUp = !tempDownPressed && this.DownButtonPressed;
            this.DownButtonPressed = tempDownPressed;

            var tempRightPressed = this.leftStick.x > controllerDeadZone;
            this.RightButtonDown = tempRightPressed && !this.RightButtonPressed;
            this.RightButtonUp = !tempRightPressed && this.RightButtonPressed;
            this.RightButtonPressed = tempRightPressed;

            var tempLeftPressed = this.leftStick.x < -controllerDeadZone;
            this.LeftButtonDown = tempLeftPressed && !this.LeftButtonPressed;
            this.LeftButtonUp = !tempLeftPressed && this.LeftButtonPressed;
            this.LeftButtonPressed = tempLeftPressed;


            // Any nonzero stick value counts as input, even one inside the dead zone. The
            // directional flags are not checked separately, since they can only be set while the
            // left stick is nonzero.
            if (this.AButtonDown || this.AButtonPressed || this.AButtonUp ||
                this.BButtonDown || this.BButtonPressed || this.BButtonUp ||
                this.StartButtonPressed || this.StartButtonUp || this.StartButtonDown ||
                this.BackButtonPressed || this.BackButtonUp || this.BackButtonDown ||
                this.leftStick.sqrMagnitude > 0 || this.rightStick.sqrMagnitude > 0)
            {
                this.HasInputThisFrame = true;
            }
            else
            {
                this.HasInputThisFrame = false;
            }
        }
    }

    /// <summary>
    /// Reports a fresh press of A or Start this frame by reading Input directly, so it works even
    /// if Update has not run. It returns false for ControllerID.Any.
    /// </summary>
    public bool CheckStartButtons()
    {
        if (this.initialized && controllerID != ControllerID.Any)
        {
            return Input.GetButtonDown(controllerID + "A") || Input.GetButtonDown(controllerID + "Start");
        }
        return false;
    }
}
