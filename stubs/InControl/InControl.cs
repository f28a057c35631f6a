// Stands in for InControl (InputManager, InputDevice, InputControl): one controller read from the
// engine stand-in's keyboard. DPad = arrow keys; LeftStick = arrow keys and A/D;
// Action1 = Z, Action2 = X (back), Action3 = C, Action4 = V, Pause = P, RightTrigger = E.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public enum InputControlType
    {
        DPadUp = 11, DPadDown = 12, DPadLeft = 13, DPadRight = 14,
        LeftStickLeft = 15, LeftStickRight = 16, RightTrigger = 17,
        Action1 = 19, Action2 = 20, Action3 = 21, Action4 = 22, Pause = 108
    }

    public class InputManager
    {
        private static readonly InputDevice msDevice = new InputDevice();

        public static InputDevice ActiveDevice { get { return msDevice; } }

        public static InputDevice ActiveControllerDevice { get { return msDevice; } }
    }

    /// <summary>
    /// Only five controls have named properties here, while an InControl device has one for every
    /// control, such as Action1 and LeftStick.
    /// </summary>
    public class InputDevice
    {
        private readonly Dictionary<InputControlType, InputControl> mControls = new Dictionary<InputControlType, InputControl>
        {
            { InputControlType.DPadUp, new InputControl(KeyCode.UpArrow) },
            { InputControlType.DPadDown, new InputControl(KeyCode.DownArrow) },
            { InputControlType.DPadLeft, new InputControl(KeyCode.LeftArrow) },
            { InputControlType.DPadRight, new InputControl(KeyCode.RightArrow) },
            { InputControlType.LeftStickLeft, new InputControl(KeyCode.LeftArrow, KeyCode.A) },
            { InputControlType.LeftStickRight, new InputControl(KeyCode.RightArrow, KeyCode.D) },
            { InputControlType.RightTrigger, new InputControl(KeyCode.E) },
            { InputControlType.Action1, new InputControl(KeyCode.Z) },
            { InputControlType.Action2, new InputControl(KeyCode.X) },
            { InputControlType.Action3, new InputControl(KeyCode.C) },
            { InputControlType.Action4, new InputControl(KeyCode.V) },
            { InputControlType.Pause, new InputControl(KeyCode.P) },
        };

        /// <summary>
        /// A control type missing from this table throws KeyNotFoundException here, where InControl
        /// returns its InputControl.Null placeholder.
        /// </summary>
        public InputControl GetControl(InputControlType controlType)
        {
            return mControls[controlType];
        }

        public InputControl Action2 { get { return mControls[InputControlType.Action2]; } }
        public InputControl Action3 { get { return mControls[InputControlType.Action3]; } }
        public InputControl RightTrigger { get { return mControls[InputControlType.RightTrigger]; } }
        public InputControl LeftStickLeft { get { return mControls[InputControlType.LeftStickLeft]; } }
        public InputControl LeftStickRight { get { return mControls[InputControlType.LeftStickRight]; } }
    }

    /// <summary>A button read from its keys: held, pressed this frame, released this frame.</summary>
    public class OneAxisInputControl
    {
        private readonly KeyCode[] mKeys;

        public OneAxisInputControl(params KeyCode[] keys)
        {
            mKeys = keys;
        }

        public bool IsPressed
        {
            get
            {
                foreach (KeyCode k in mKeys)
                    if (Input.GetKey(k)) return true;
                return false;
            }
        }

        public bool WasPressed
        {
            get
            {
                foreach (KeyCode k in mKeys)
                    if (Input.GetKeyDown(k)) return true;
                return false;
            }
        }

        public bool WasReleased
        {
            get
            {
                foreach (KeyCode k in mKeys)
                    if (Input.GetKeyUp(k)) return !IsPressed;
                return false;
            }
        }

        public static implicit operator bool(OneAxisInputControl instance)
        {
            return instance.IsPressed;
        }
    }

    public class InputControl : OneAxisInputControl
    {
        public InputControl(params KeyCode[] keys) : base(keys)
        {
        }
    }
}
