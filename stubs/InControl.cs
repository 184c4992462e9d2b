// Stand-in for the InControl input library (InputManager, InputDevice and its controls): no hardware; the host or a test attaches devices, sets their controls' raw state, and InputManager.Update() advances it once per frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public enum InputControlType
    {
        None,
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        RightStickUp,
        RightStickDown,
        RightStickLeft,
        RightStickRight,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        Action1,
        Action2,
        Action3,
        Action4,
        Back,
        Start,
        Command
    }

    // One value with its state this frame and the last: pressed while the value isn't zero.
    public class OneAxisInputControl
    {
        private float rawValue;
        private float thisValue;
        private float lastValue;

        public float Value { get { return thisValue; } }
        public bool IsPressed { get { return thisValue != 0f; } }
        public bool LastState { get { return lastValue != 0f; } }
        public bool WasPressed { get { return IsPressed && !LastState; } }
        public bool WasReleased { get { return !IsPressed && LastState; } }
        public bool HasChanged { get { return thisValue != lastValue; } }

        // Stand-in only: the raw value read at the next InputManager.Update() (held until set again).
        public void SetValue(float value)
        {
            rawValue = Mathf.Clamp(value, -1f, 1f);
        }

        // Stand-in only: a button held down (true) or let go (false) from the next InputManager.Update().
        public void SetState(bool state)
        {
            SetValue(state ? 1f : 0f);
        }

        internal float RawValue { get { return rawValue; } }

        internal void Commit(float value)
        {
            lastValue = thisValue;
            thisValue = value;
        }

        internal void Commit()
        {
            Commit(rawValue);
        }

        public static implicit operator bool(OneAxisInputControl control)
        {
            return control != null && control.IsPressed;
        }
    }

    public class InputControl : OneAxisInputControl
    {
        // A control that a device lacks: never changes.
        public static readonly InputControl Null = new InputControl("None", InputControlType.None);

        public InputControl(string handle, InputControlType target)
        {
            Handle = handle;
            Target = target;
        }

        public string Handle { get; private set; }
        public InputControlType Target { get; private set; }
    }

    // A stick or the d-pad, made of its four directions (each 0..1): Value = (Right - Left, Up - Down).
    public class TwoAxisInputControl
    {
        private Vector2 thisValue;

        public TwoAxisInputControl(InputControl up, InputControl down, InputControl left, InputControl right)
        {
            Up = up;
            Down = down;
            Left = left;
            Right = right;
        }

        public OneAxisInputControl Up { get; private set; }
        public OneAxisInputControl Down { get; private set; }
        public OneAxisInputControl Left { get; private set; }
        public OneAxisInputControl Right { get; private set; }

        public float X { get { return thisValue.x; } }
        public float Y { get { return thisValue.y; } }
        public Vector2 Value { get { return thisValue; } }
        public Vector2 Vector { get { return thisValue; } }
        public bool IsPressed { get { return thisValue != Vector2.zero; } }

        internal void Commit()
        {
            thisValue = Vector2.ClampMagnitude(new Vector2(Right.Value - Left.Value, Up.Value - Down.Value), 1f);
        }

        public static implicit operator bool(TwoAxisInputControl control)
        {
            return control != null && control.IsPressed;
        }
    }

    // A standard pad: both sticks, the d-pad, Action1..4, Back, Start and Command (pressed with Start or Back, or set itself).
    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice("None");

        private readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();
        private static readonly InputControlType[] actionTypes =
        {
            InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4
        };

        public InputDevice() : this("Stand-in Controller")
        {
        }

        public InputDevice(string name)
        {
            Name = name;
            foreach (InputControlType type in Enum.GetValues(typeof(InputControlType)))
            {
                if (type != InputControlType.None)
                {
                    controls[type] = new InputControl(type.ToString(), type);
                }
            }
            AnyButton = new InputControl("Any Button", InputControlType.None);
            LeftStick = new TwoAxisInputControl(LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight);
            RightStick = new TwoAxisInputControl(GetControl(InputControlType.RightStickUp), GetControl(InputControlType.RightStickDown),
                GetControl(InputControlType.RightStickLeft), GetControl(InputControlType.RightStickRight));
            DPad = new TwoAxisInputControl(DPadUp, DPadDown, DPadLeft, DPadRight);
        }

        public string Name { get; set; }
        public ulong LastChangeTick { get; private set; }

        public TwoAxisInputControl LeftStick { get; private set; }
        public TwoAxisInputControl RightStick { get; private set; }
        public TwoAxisInputControl DPad { get; private set; }
        public InputControl AnyButton { get; private set; }

        public InputControl LeftStickUp { get { return GetControl(InputControlType.LeftStickUp); } }
        public InputControl LeftStickDown { get { return GetControl(InputControlType.LeftStickDown); } }
        public InputControl LeftStickLeft { get { return GetControl(InputControlType.LeftStickLeft); } }
        public InputControl LeftStickRight { get { return GetControl(InputControlType.LeftStickRight); } }
        public InputControl DPadUp { get { return GetControl(InputControlType.DPadUp); } }
        public InputControl DPadDown { get { return GetControl(InputControlType.DPadDown); } }
        public InputControl DPadLeft { get { return GetControl(InputControlType.DPadLeft); } }
        public InputControl DPadRight { get { return GetControl(InputControlType.DPadRight); } }
        public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
        public InputControl Action2 { get { return GetControl(InputControlType.Action2); } }
        public InputControl Command { get { return GetControl(InputControlType.Command); } }
        public bool CommandWasPressed { get { return Command.WasPressed; } }

        public bool HasControl(InputControlType type)
        {
            return controls.ContainsKey(type);
        }

        public InputControl GetControl(InputControlType type)
        {
            InputControl control;
            return controls.TryGetValue(type, out control) ? control : InputControl.Null;
        }

        // One frame: every control takes its raw value, then AnyButton, Command and the sticks follow from them.
        internal void Commit(ulong tick)
        {
            bool changed = false;
            foreach (KeyValuePair<InputControlType, InputControl> pair in controls)
            {
                if (pair.Key != InputControlType.Command)
                {
                    pair.Value.Commit();
                    changed |= pair.Value.HasChanged;
                }
            }

            bool anyAction = false;
            foreach (InputControlType type in actionTypes)
            {
                anyAction |= GetControl(type).IsPressed;
            }
            AnyButton.Commit(anyAction ? 1f : 0f);

            bool commandSource = GetControl(InputControlType.Start).IsPressed || GetControl(InputControlType.Back).IsPressed;
            Command.Commit(commandSource ? 1f : Command.RawValue);
            changed |= Command.HasChanged;

            LeftStick.Commit();
            RightStick.Commit();
            DPad.Commit();

            if (changed)
            {
                LastChangeTick = tick;
            }
        }
    }

    public static class InputManager
    {
        private static ulong tick;

        // Advanced by the frame loop once per frame, before the scripts.
        static InputManager()
        {
            Host.BeforeFrame += Update;
        }

        // The attached devices (a host or a test adds and removes them).
        public static List<InputDevice> Devices { get; private set; } = new List<InputDevice>();

        // The device whose controls changed last, or InputDevice.Null.
        public static InputDevice ActiveDevice { get; private set; } = InputDevice.Null;

        // Stand-in only: one frame of input (Host.Frame() calls it through Host.BeforeFrame); controls take the raw values set on them.
        public static void Update()
        {
            tick++;
            if (!Devices.Contains(ActiveDevice))
            {
                ActiveDevice = InputDevice.Null;
            }
            foreach (InputDevice device in Devices.ToArray())
            {
                device.Commit(tick);
                if (device.LastChangeTick > ActiveDevice.LastChangeTick)
                {
                    ActiveDevice = device;
                }
            }
        }

        // Stand-in only: no devices, no active device (between tests).
        public static void Reset()
        {
            Devices.Clear();
            ActiveDevice = InputDevice.Null;
            tick = 0;
        }
    }
}
