/*
 * Records, once per frame, which back inputs fired and, only if any did, which modal surfaces are
 * open. Both results are cached in static fields keyed by the frame count. The two Takes overloads
 * call fDecide first, so every owner asking in the same frame sees the same key and surface sets.
 * They then pass those sets to UWBackChain, which rules whether that owner gets the request.
 * fStates builds the surface set by reading each surface's own query and adding one flag per open
 * surface through fSet.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// Decides once per frame which back keys were pressed and which surfaces are open, then
/// answers whether a given owner takes this frame's back request, in the order
/// <see cref="UWBackChain"/> sets out.
/// </summary>
public static class UWBack
{
    //- The frame decided, its back keys and the surfaces open in it.
    private static int msiFrame = -1;
    /// <summary>
    /// Stays None on frames with no back input; Takes then answers false for every owner.
    /// </summary>
    private static UWBackKey meKeys;
    /// <summary>
    /// Only filled on frames where a key fired; on other frames it is 0 and never read.
    /// </summary>
    private static UWBackState meStates;

    /// <summary>
    /// Whether this frame's back request belongs to the named owner.
    /// </summary>
    public static bool Takes(UWBackOwner peOwner)
    {
        // Must run first, or the keys and states tested below could still belong to an earlier
        // frame.
        fDecide();

        // With no key pressed the chain is never asked, so an owner cannot take a request nobody
        // made.
        return meKeys != UWBackKey.None && UWBackChain.Takes(peOwner, meKeys, meStates);
    }

    /// <summary>
    /// Whether this frame's back request belongs to the named owner, counting only the keys
    /// that owner listens to.
    /// </summary>
    public static bool Takes(UWBackOwner peOwner, UWBackKey peKeys)
    {
        fDecide();

        // Masks the keys before the chain sees them. If Escape and Confirm both fired and the
        // owner passes only Escape, the chain is asked about Escape alone; an owner passing only
        // Back gets false.
        return (meKeys & peKeys) != UWBackKey.None && UWBackChain.Takes(peOwner, meKeys & peKeys, meStates);
    }

    private static void fDecide()
    {
        // Later calls in the same frame reuse the cached sets, so input and surface queries run at
        // most once per frame.
        if (msiFrame == Time.frameCount)
        {
            return;
        }

        msiFrame = Time.frameCount;

        meKeys = fKeys();
        // Skips the many surface queries on the usual frame with no back input.
        meStates = meKeys != UWBackKey.None ? fStates() : 0;
    }

    /// <summary>
    /// The back keys and buttons pressed this frame.
    /// </summary>
    private static UWBackKey fKeys()
    {
        // Flags are OR-ed together, so several back inputs in one frame all reach the chain.
        UWBackKey lePressed = UWBackKey.None;
        Keyboard lOKeyboard = Keyboard.current;
        Gamepad lOGamepad = Gamepad.current;

        if (lOKeyboard != null && lOKeyboard.escapeKey.wasPressedThisFrame)
        {
            lePressed |= UWBackKey.Escape;
        }

        if (UWInput.Performed(UWAct.Back))
        {
            lePressed |= UWBackKey.Back;
        }

        if (UWInput.Pressed(UWAct.Confirm))
        {
            lePressed |= UWBackKey.Confirm;
        }

        if (lOGamepad != null && lOGamepad.buttonEast.wasPressedThisFrame)
        {
            lePressed |= UWBackKey.GamepadEast;
        }

        // Needs a current gamepad and some pad press before the pad confirm check is made.
        if (lOGamepad != null && UWGamepad.AnyPressed() && UWInput.PadPressed(UWAct.Confirm, 0, "<Gamepad>/buttonEast"))
        {
            lePressed |= UWBackKey.Controller;
        }

        return lePressed;
    }

    /// <summary>
    /// Every surface this frame's back request can fall to, each read through the query that
    /// already answers for that surface.
    /// </summary>
    private static UWBackState fStates()
    {
        UWBackState lOOpen = 0;
        UWGameUI lOGameUi = UWScene.GameUi;
        Interaction lOInteraction = lOGameUi != null ? lOGameUi.fFindInteraction() : null;
        // The UW2 game screen is looked up only in the second game world; otherwise its surface
        // checks below read false.
        UWGameScreenUw2 lOGameScreen = UWGameRun.IsSecondGameWorld ? UWGameScreenUw2.Current : null;
        bool lbPagingModal = lOInteraction != null && lOInteraction.PagingTakesKeys;
        bool lbPictureModal = lOInteraction != null && lOInteraction.PictureTakesKeys;

        // The order of these calls does not matter, since each only ORs in its flag; priority
        // between surfaces is decided by UWBackChain.
        fSet(ref lOOpen, UWBackState.Cutscene, UWScene.IntroPlayer != null && UWScene.IntroPlayer.HoldsKeys);
        fSet(ref lOOpen, UWBackState.RoamingSight, UWRoamingSight.IsAnyRunning);
        fSet(ref lOOpen, UWBackState.DebugType, UWDebugTools.IsTyping);
        fSet(ref lOOpen, UWBackState.CommandEffectsScreen, UWSetupMenu.IsEffectsScreenOpen);
        fSet(ref lOOpen, UWBackState.CommandCapture, UWSetupMenu.IsCapturingInput);
        fSet(ref lOOpen, UWBackState.CommandSettingsPage, UWSetupMenu.HasOpenPanel);
        fSet(ref lOOpen, UWBackState.KitRowType, UWKitRows.IsTyping);
        fSet(ref lOOpen, UWBackState.HelpWindowCapturesKeys, UWHelpWindow.BlocksGameKeys);
        fSet(ref lOOpen, UWBackState.SquareCapturingLetter, UWLetterGrid.IsShown);
        fSet(ref lOOpen, UWBackState.CharacterCreationNameField, UWCharacterCreationScreen.IsTypingName || UWCharacterCreationScreenUw2.IsTypingName);
        fSet(ref lOOpen, UWBackState.MapWritingAfterCursor, (lOGameUi != null && lOGameUi.Map.IsWritingNote) || (lOGameScreen != null && UWMapScreenUw2.IsWriting));
        fSet(ref lOOpen, UWBackState.CommandSaveGameSlot, (lOGameUi != null && lOGameUi.Options.miSaveSlotTyping > 0) || (lOGameScreen != null && lOGameScreen.IsTypingSaveName));
        fSet(ref lOOpen, UWBackState.InstrumentPlaying, UWInstrumentPlayer.IsPlaying);
        fSet(ref lOOpen, UWBackState.ConversationTypingAnswer, UWConversationController.IsTypingAnswer || (lOGameScreen != null && UWConversationScreenUw2.IsTyping));
        fSet(ref lOOpen, UWBackState.InteractionPromptVisible, lOInteraction != null && lOInteraction.IsPromptActive);
        fSet(ref lOOpen, UWBackState.InteractionChanting, lOInteraction != null && lOInteraction.IsChanting);
        fSet(ref lOOpen, UWBackState.ModernBagsOpen, UWModernBags.IsMenuOpen);
        fSet(ref lOOpen, UWBackState.ModernBagsSplitting, UWModernBags.IsSplitting);
        fSet(ref lOOpen, UWBackState.ModernGameMenuNaming, UWModernGameMenu.IsTypingName);
        fSet(ref lOOpen, UWBackState.ModernScreenMenu, UWScreenUi.IsScreenMenuOpen);
        fSet(ref lOOpen, UWBackState.ConversationOpen, UWConversationController.IsAnyOpen || (lOGameScreen != null && UWConversationScreenUw2.IsOpen));
        fSet(ref lOOpen, UWBackState.MapOpen, (lOGameUi != null && lOGameUi.Map.IsMapVisible) || (lOGameScreen != null && UWMapScreenUw2.IsOpen));
        fSet(ref lOOpen, UWBackState.ModernUI, UWModernUi.IsMenuOpen);
        fSet(ref lOOpen, UWBackState.ModernClosableOpen, UWModernUi.HasClosable);
        fSet(ref lOOpen, UWBackState.KeyBindingCapture, UWKeyBindings.HoldsKeys);
        fSet(ref lOOpen, UWBackState.KeyNavActive, UWSetupMenu.IsKeyNavOn);
        fSet(ref lOOpen, UWBackState.ModernLayoutDialog, UWModernLayoutEditor.IsAskingLeave);
        // Counts as open while the UW2 screen waits for a page, or when page input was used this
        // frame, and not only while an interaction pages.
        fSet(ref lOOpen, UWBackState.PagingDialogueModal, lbPagingModal || UWGameScreenUw2.IsWaitingForPage || UWPageInput.ConsumedThisFrame);
        fSet(ref lOOpen, UWBackState.PictureDialogueModal, lbPictureModal);

        return lOOpen;
    }

    /// <summary>
    /// Only ever adds a flag and never clears one; fStates starts from 0 on each call, so no
    /// earlier frame's flags carry over.
    /// </summary>
    private static void fSet(ref UWBackState peStates, UWBackState peState, bool pbHolds)
    {
        if (pbHolds)
        {
            peStates |= peState;
        }
    }
}
