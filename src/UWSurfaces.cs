using UnityEngine;

// The state each surface sets while it is open or typing, read by the back keys and the music.
public static class UWRoamingSight { public static bool IsAnyRunning; }
public static class UWDebugTools { public static bool IsTyping; }
public static class UWSetupMenu { public static bool IsEffectsScreenOpen, IsCapturingInput, HasOpenPanel, IsKeyNavOn; }
public static class UWKitRows { public static bool IsTyping; }
public static class UWHelpWindow { public static bool BlocksGameKeys; }
public static class UWLetterGrid { public static bool IsShown; }
public static class UWCharacterCreationScreen { public static bool IsTypingName; }
public static class UWCharacterCreationScreenUw2 { public static bool IsTypingName; }
public static class UWInstrumentPlayer { public static bool IsPlaying; }
public static class UWModernBags { public static bool IsMenuOpen, IsSplitting; }
public static class UWModernGameMenu { public static bool IsTypingName; }
public static class UWScreenUi { public static bool IsScreenMenuOpen; }
public static class UWModernUi { public static bool IsMenuOpen, HasClosable; }
public static class UWKeyBindings { public static bool HoldsKeys; }
public static class UWModernLayoutEditor { public static bool IsAskingLeave; }
public static class UWMainMenu { public static bool IsOpen; }
public static class UWSoundOptions { public static bool MusicEnabled = true; }
public static class UWConversationController { public static bool IsAnyOpen, IsTypingAnswer; }
public static class UWConversationScreenUw2 { public static bool IsOpen, IsTyping; }

/// <summary>UW2's map screen: its state and its picture source.</summary>
public static class UWMapScreenUw2
{
    public static bool IsOpen, IsWriting;
    public static IUWMinimapPictures Pictures;
}

/// <summary>The page input; consumed for the frame it was consumed in.</summary>
public static class UWPageInput
{
    private static int msiConsumedFrame = -1;

    public static bool ConsumedThisFrame => msiConsumedFrame == Time.frameCount;

    public static void Consume() => msiConsumedFrame = Time.frameCount;
}

/// <summary>UW2's game screen: its command and typing state; it makes the map screen's pictures.</summary>
public sealed class UWGameScreenUw2 : MonoBehaviour
{
    public enum CommandEnum { None, Fight }

    public static UWGameScreenUw2 Current;
    public static CommandEnum Command;
    public static bool IsWaitingForPage;
    public bool IsTypingSaveName;

    private void Awake()
    {
        Current = this;
        UWMapScreenUw2.Pictures = new UWAutomapPictures(UWScene.GameUi);
    }
}

/// <summary>UW2's world view.</summary>
public sealed class UWWorldViewUw2 : MonoBehaviour
{
    public static UWWorldViewUw2 Current;

    private void Awake()
    {
        Current = this;
    }
}
