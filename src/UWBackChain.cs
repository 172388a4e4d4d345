/// <summary>The back keys and buttons.</summary>
[System.Flags]
public enum UWBackKey
{
    None = 0,
    Escape = 1,
    Back = 2,
    Confirm = 4,
    GamepadEast = 8,
    Controller = 16
}

/// <summary>The surfaces a back request can fall to.</summary>
[System.Flags]
public enum UWBackState
{
    Cutscene = 1 << 0,
    RoamingSight = 1 << 1,
    DebugType = 1 << 2,
    CommandEffectsScreen = 1 << 3,
    CommandCapture = 1 << 4,
    CommandSettingsPage = 1 << 5,
    KitRowType = 1 << 6,
    HelpWindowCapturesKeys = 1 << 7,
    SquareCapturingLetter = 1 << 8,
    CharacterCreationNameField = 1 << 9,
    MapWritingAfterCursor = 1 << 10,
    CommandSaveGameSlot = 1 << 11,
    InstrumentPlaying = 1 << 12,
    ConversationTypingAnswer = 1 << 13,
    InteractionPromptVisible = 1 << 14,
    InteractionChanting = 1 << 15,
    ModernBagsOpen = 1 << 16,
    ModernBagsSplitting = 1 << 17,
    ModernGameMenuNaming = 1 << 18,
    ModernScreenMenu = 1 << 19,
    ConversationOpen = 1 << 20,
    MapOpen = 1 << 21,
    ModernUI = 1 << 22,
    ModernClosableOpen = 1 << 23,
    KeyBindingCapture = 1 << 24,
    KeyNavActive = 1 << 25,
    ModernLayoutDialog = 1 << 26,
    PagingDialogueModal = 1 << 27,
    PictureDialogueModal = 1 << 28
}

/// <summary>Who takes a back request: one owner per surface, and the World when none is open.</summary>
public enum UWBackOwner
{
    World,
    Cutscene,
    RoamingSight,
    DebugTools,
    SetupMenu,
    KitRows,
    HelpWindow,
    LetterGrid,
    CharacterCreation,
    Map,
    Options,
    Instrument,
    Conversation,
    Interaction,
    ModernBags,
    ModernGameMenu,
    ScreenUi,
    ModernUi,
    KeyBindings,
    ModernLayoutEditor
}

/// <summary>The order in which open surfaces take a back request.</summary>
public static class UWBackChain
{
    /// <summary>Key captures and modal dialogues first, then text entry, then open surfaces, the modern UI last.</summary>
    private static readonly (UWBackState, UWBackOwner)[] msOChain =
    {
        (UWBackState.Cutscene, UWBackOwner.Cutscene),
        (UWBackState.KeyBindingCapture, UWBackOwner.KeyBindings),
        (UWBackState.CommandCapture, UWBackOwner.SetupMenu),
        (UWBackState.SquareCapturingLetter, UWBackOwner.LetterGrid),
        (UWBackState.HelpWindowCapturesKeys, UWBackOwner.HelpWindow),
        (UWBackState.RoamingSight, UWBackOwner.RoamingSight),
        (UWBackState.ModernLayoutDialog, UWBackOwner.ModernLayoutEditor),
        (UWBackState.PagingDialogueModal, UWBackOwner.Interaction),
        (UWBackState.PictureDialogueModal, UWBackOwner.Interaction),
        (UWBackState.DebugType, UWBackOwner.DebugTools),
        (UWBackState.KitRowType, UWBackOwner.KitRows),
        (UWBackState.CharacterCreationNameField, UWBackOwner.CharacterCreation),
        (UWBackState.MapWritingAfterCursor, UWBackOwner.Map),
        (UWBackState.CommandSaveGameSlot, UWBackOwner.Options),
        (UWBackState.ConversationTypingAnswer, UWBackOwner.Conversation),
        (UWBackState.ModernGameMenuNaming, UWBackOwner.ModernGameMenu),
        (UWBackState.ModernBagsSplitting, UWBackOwner.ModernBags),
        (UWBackState.InteractionPromptVisible, UWBackOwner.Interaction),
        (UWBackState.InteractionChanting, UWBackOwner.Interaction),
        (UWBackState.InstrumentPlaying, UWBackOwner.Instrument),
        (UWBackState.CommandEffectsScreen, UWBackOwner.SetupMenu),
        (UWBackState.CommandSettingsPage, UWBackOwner.SetupMenu),
        (UWBackState.KeyNavActive, UWBackOwner.SetupMenu),
        (UWBackState.ConversationOpen, UWBackOwner.Conversation),
        (UWBackState.MapOpen, UWBackOwner.Map),
        (UWBackState.ModernBagsOpen, UWBackOwner.ModernBags),
        (UWBackState.ModernScreenMenu, UWBackOwner.ScreenUi),
        (UWBackState.ModernClosableOpen, UWBackOwner.ModernUi),
        (UWBackState.ModernUI, UWBackOwner.ModernUi)
    };

    /// <summary>Whether the owner takes the request: the first open state in the chain decides, the World when none is open.</summary>
    public static bool Takes(UWBackOwner peOwner, UWBackKey peKeys, UWBackState peStates)
    {
        // Every back key falls to the same owner; UWBack has already kept the keys that count.
        foreach ((UWBackState leState, UWBackOwner leOwner) in msOChain)
        {
            if ((peStates & leState) != 0)
            {
                return peOwner == leOwner;
            }
        }

        return peOwner == UWBackOwner.World;
    }
}
