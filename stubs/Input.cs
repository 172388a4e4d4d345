// Stand-in for the engine's input package (UnityEngine.InputSystem): the devices and controls the project reads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name;
        public virtual IReadOnlyList<InputControl> allControls => new InputControl[0];
        public InputControl this[string psPath] => allControls.First(lO => lO.name == psPath);
    }

    /// <summary>
    /// Keyboard here lists no child controls, so looking up a key by name throws, unlike Unity,
    /// whose keyboard lists all its keys.
    /// </summary>
    public class Keyboard : InputControl
    {
        public static Keyboard current { get; set; } = new Keyboard();
        public readonly ButtonControl escapeKey = new ButtonControl { name = "escape" };
        public readonly ButtonControl backspaceKey = new ButtonControl { name = "backspace" };
        public readonly ButtonControl enterKey = new ButtonControl { name = "enter" };
    }

    public class Gamepad : InputControl
    {
        public static Gamepad current { get; set; } = new Gamepad();
        public static IReadOnlyList<Gamepad> all => current == null ? new Gamepad[0] : new[] { current };
        public readonly ButtonControl buttonEast = new ButtonControl { name = "buttonEast" };
        public override IReadOnlyList<InputControl> allControls => new InputControl[] { buttonEast };
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private int miPressedFrame = -1;
        public bool wasPressedThisFrame => miPressedFrame == Time.frameCount;

        /// <summary>The host presses the control in the current frame.</summary>
        public void Press() => miPressedFrame = Time.frameCount;
    }
}
