/*
 * Tracks which input source the player used last and pairs input devices with player IDs. Update
 * runs each frame: it refreshes the keyboard wrapper, shifts the stored mouse positions and sets
 * lastInputFromKeyboard. GetInputInstance reads that flag for ControllerID.Any and otherwise looks
 * up the pairs that LookForController fills during controller selection. CancelFoundController,
 * ClearControllerPairs and ScrubControllerPairs remove pairs. Until Awake has run,
 * GetInputInstance returns null.
 */
using UnityEngine;
using InControl;
using System.Collections.Generic;

public class ControllerInputManager : Singleton<ControllerInputManager>
{
	public static bool JOYSTICKS_ADD_CONTROLLER;

	const bool allowMultiControls = false;

	public Dictionary<ControllerID, InputDevice> playerControllerPairs;
	private bool lookingForControllers = true;
	private int nextControllerID = 1;
	KeyboardDeviceInput keyboardControls = new KeyboardDeviceInput();
	public bool lastInputFromKeyboard { get; private set; }
	private ControllerID lastInputDevice = ControllerID.Any;

	private Vector2 lastMousePosition;
	private Vector2 mousePosition;

	bool initialized = false;

	private void Awake()
	{
		playerControllerPairs = new Dictionary<ControllerID, InputDevice>();

		// Both mouse fields start at the current position, so the first GetMouseDelta is zero
		// rather than a jump from the origin.
		lastMousePosition = Input.mousePosition;
		mousePosition = Input.mousePosition;

		nextControllerID = 1;
        lastInputFromKeyboard = true;
		initialized = true;
	}

    // 3 use cases - get controller we know is in game (action, movement, etc.) which either pulls from keyboard, any controller, or a specific controller
    //             - controller menu looking for new controllers
    //             - menu controls (maybe mouse, maybe menu in-game)
    public InputDevice GetInputInstance(ControllerID controllerID = ControllerID.Any)
    {
        if (!initialized)
        {
            return null;
        }

        // Any follows whatever Update saw last: the keyboard wrapper if keyboard input came last,
        // otherwise InControl's active device.
        if (controllerID == ControllerID.Any)
        {
            if (lastInputFromKeyboard)
            {
                return keyboardControls;
            }
            else
            {
                return InputManager.ActiveDevice;
            }
        }

        // A specific ID that was never paired, or was later removed, yields null, so callers must
        // handle a missing device.
        if (playerControllerPairs.ContainsKey(controllerID))
        {
            return playerControllerPairs[controllerID];
        }
        else
        {
			return null;
        }
    }

	public Vector2 GetMouseDelta()
	{
		return mousePosition - lastMousePosition;
	}

	public ControllerID LookForController()
	{
		// The keyboard is checked before any gamepad and can only be paired once, under KB, when
		// its start buttons are pressed.
		if (!playerControllerPairs.ContainsKey(ControllerID.KB) && keyboardControls.CheckStartButtons())
		{
			playerControllerPairs.Add(ControllerID.KB, keyboardControls);			
			return ControllerID.KB;   
		}

		foreach (InputDevice controller in InputManager.Devices)
		{
			// && binds tighter than ||, so Start is read only on devices that have that control.
			if (controller.Action1.WasPressed 
                || controller.HasControl(InputControlType.Start) && controller.GetControl(InputControlType.Start).WasPressed
                || controller.Command.WasPressed)
			{
				// A device already paired under any ID is skipped, so one pad cannot join twice.
				if (playerControllerPairs.ContainsValue(controller))
				{
					continue;
				}

				// The search restarts at 1 on every call, so the lowest free ID is taken: with IDs
				// 1 and 3 paired, the new device gets 2.
				nextControllerID = 1;
				while (playerControllerPairs.ContainsKey((ControllerID)nextControllerID)) nextControllerID++;
				ControllerID controllerID = (ControllerID)nextControllerID;
				nextControllerID++;

				playerControllerPairs.Add(controllerID, controller);

				return controllerID;
			}
		}
		
		// Any means no new device pressed a join button this frame; at most one device is paired
		// per call.
		return ControllerID.Any;
	}

	public void CancelFoundController(ControllerID controllerID)
	{
        if (playerControllerPairs.ContainsKey(controllerID))
        {
            playerControllerPairs.Remove(controllerID);
        }

		if (controllerID != ControllerID.KB) nextControllerID--;
	}

	public void ClearControllerPairs()
	{
		playerControllerPairs.Clear();
		nextControllerID = 1;
	}

	/// <summary>
	/// A device held under two or more IDs loses every one of them, not just the extras. IDs are
	/// gathered first and removed afterwards because a Dictionary cannot be changed while it is
	/// enumerated.
	/// </summary>
	public void ScrubControllerPairs()
	{
		List<ControllerID> idsToRemove = new List<ControllerID>();

		foreach (KeyValuePair<ControllerID, InputDevice> controllerInfo in playerControllerPairs)
		{
			if (controllerInfo.Key == ControllerID.KB || idsToRemove.Contains(controllerInfo.Key))
			{
				continue;
			}
			else
			{
				foreach (KeyValuePair<ControllerID, InputDevice> controllerInfoSecondary in playerControllerPairs)
				{
					if (controllerInfo.Key == controllerInfoSecondary.Key)
					{
						continue;
					}

					if (controllerInfoSecondary.Value == controllerInfo.Value)
					{
						idsToRemove.Add(controllerInfoSecondary.Key);
						idsToRemove.Add(controllerInfo.Key);
					}
				}
			}
		}
		
		foreach (ControllerID id in idsToRemove)
		{
			if (playerControllerPairs.ContainsKey(id))
			{
				playerControllerPairs.Remove(id);
			}
		}
	}

	public ControllerID GetLastInputDevice()
	{
		return lastInputDevice;
	}

	private void Update()
	{
		if (initialized)
		{
			keyboardControls.Update();

            lastMousePosition = mousePosition;
            mousePosition = Input.mousePosition;

            // Keyboard input takes priority for the frame; pads are checked only when there is
            // none, and any button, Command or stick deflection on a pad counts.
            if (keyboardControls.HasInputThisFrame)
            {
                lastInputFromKeyboard = true;
            }
            else
            {
                foreach (InputDevice device in InputManager.Devices)
                {
                    if (device.AnyButton)
                    {
                        lastInputFromKeyboard = false;
                    }
                    else if (device.Command)
                    {
                        lastInputFromKeyboard = false;
                    }
                    else
                    {
                        Vector2 vec = device.RightStick.Vector;
                        if (vec.sqrMagnitude > 0)
                        {
                            lastInputFromKeyboard = false;
                        }
                        else if (device.LeftStick.Vector.sqrMagnitude > 0)
                        {
                            lastInputFromKeyboard = false;
                        }
                    }
                }
            }
		}
	}
}
