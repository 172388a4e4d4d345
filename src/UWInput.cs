using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>The game's acts that keys and buttons perform.</summary>
public enum UWAct { Back, Confirm }

/// <summary>The acts as pressed this frame: Back is Backspace, Confirm is Enter.</summary>
public static class UWInput
{
    public static bool Pressed(UWAct peAct)
    {
        Keyboard lOKeyboard = Keyboard.current;

        return lOKeyboard != null && (peAct == UWAct.Back ? lOKeyboard.backspaceKey : lOKeyboard.enterKey).wasPressedThisFrame;
    }

    public static bool Performed(UWAct peAct) => Pressed(peAct);

    /// <summary>Whether the control the path names, bound to the act, was pressed this frame on that pad.</summary>
    public static bool PadPressed(UWAct peAct, int piPad, string psPath)
    {
        return piPad >= 0 && piPad < Gamepad.all.Count && Gamepad.all[piPad][psPath.Substring(psPath.LastIndexOf('/') + 1)] is ButtonControl lOButton && lOButton.wasPressedThisFrame;
    }
}

/// <summary>The current gamepad.</summary>
public static class UWGamepad
{
    /// <summary>Whether any of its buttons was pressed this frame.</summary>
    public static bool AnyPressed()
    {
        if (Gamepad.current == null)
        {
            return false;
        }

        foreach (InputControl lOControl in Gamepad.current.allControls)
        {
            if (lOControl is ButtonControl lOButton && lOButton.wasPressedThisFrame)
            {
                return true;
            }
        }

        return false;
    }
}
