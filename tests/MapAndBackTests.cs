/*
 * Tests reading a generated game folder, building the UW2 automap pictures from it, and routing
 * back keys to the open surfaces. Each test restarts the game with GameFolder.Start; UW2 is chosen
 * by the presence of UW2.EXE, and its ark holds map, seen-tile and note blocks for level 0 only. A
 * DataImport over a folder that does not exist shows which parts come back empty and which come
 * back null. The back-key test starts a new frame with Host.Step before each press, because a
 * button counts as pressed only in the frame it was pressed in.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport;
using UWDataImport.Audio;
using UWDataImport.UWData;
using Xunit;

public class MapAndBackTests
{
    [Fact]
    public void DataGivesTheFolderGameAndEmptyPartsForMissingFiles()
    {
        GameFolder.Start(true);
        Assert.Equal(UWGame.UW2, UWScene.GameUi.mOUWData.GameData.Profile.Game);
        Assert.Equal(80, UWScene.GameUi.mOUWData.Levels.Count);
        // Level 1 has no note block, which gives an empty list rather than null.
        Assert.Empty(UWScene.GameUi.mOUWData.GetMapNotes(1));

        DataImport lOEmpty = new DataImport(Path.Combine(Path.GetTempPath(), "uwnone"));
        Assert.Equal(UWGame.UW1, lOEmpty.Game);
        Assert.Empty(lOEmpty.Levels);
        // Without an ark the notes are null, unlike the empty list above.
        Assert.Null(lOEmpty.GetMapNotes(0));
        Assert.Empty(lOEmpty.Textures.BitmapFiles);
        Assert.Null(lOEmpty.Fonts.Get(UWFonts.FontType.AutomapLabels));
        Assert.Null(UWSoundFolders.Of(lOEmpty));
    }

    [Fact]
    public void AutomapPicturesGiveTilesParchmentNotesAndThePlayerPixel()
    {
        GameFolder.Start(true);
        // Eight units per tile puts (84, 164) at 10.5 and 20.5, inside tile (10, 20).
        UWScene.GameUi.mCharacter.transform.position = new Vector3(84f, 0f, 164f);
        IUWMinimapPictures lOPictures = UWMapScreenUw2.Pictures;
        byte[] lyMarked = lOPictures.BuildTiles(true).GetRawTextureData();
        byte[] lyPlain = lOPictures.BuildTiles(false).GetRawTextureData();
        Assert.Equal(lyPlain, lOPictures.BuildTiles(false).GetRawTextureData());

        // Only the player's tile (10, 20) differs: its nine pixels, rows from the south.
        int[] liDiffer = Enumerable.Range(0, 192 * 192).Where(li => lyMarked[4 * li] != lyPlain[4 * li] || lyMarked[(4 * li) + 3] != lyPlain[(4 * li) + 3]).ToArray();
        Assert.Equal(9, liDiffer.Length);
        Assert.All(liDiffer, li => Assert.Equal((20, 10), (li / 192 / 3, li % 192 / 3)));
        Assert.Equal(255, lyPlain[((((20 * 3) * 192) + (11 * 3)) * 4) + 3]);
        Assert.Equal(0, lyPlain[((((21 * 3) * 192) + (11 * 3)) * 4) + 3]);
        // Tile (13, 20) is the diagonal one: pixel rows 60 to 62 and columns 39 to 41, of which
        // six of the nine are opaque.
        Assert.Equal(6, Enumerable.Range(0, 9).Count(li => lyPlain[((((60 + (li / 3)) * 192) + 39 + (li % 3)) * 4) + 3] == 255));

        // This filter swaps red and blue; it is cleared right after, since it is static.
        UWColourVision.Filter = new float[,] { { 0f, 0f, 1f }, { 0f, 1f, 0f }, { 1f, 0f, 0f } };
        byte[] lySwapped = lOPictures.BuildTiles(false).GetRawTextureData();
        UWColourVision.Filter = null;
        Assert.Equal(lyPlain[(((60 * 192) + 33) * 4) + 2], lySwapped[((60 * 192) + 33) * 4]);

        // Screen 0 by name is A.BYT, whose top-left pixel is palette entry 1.
        Texture2D lOParchment = lOPictures.GetParchment();
        // Row 199 of the bottom-up texture is the screen's top row; 252 is the palette's 6-bit red
        // of 63 times four.
        Assert.Equal(252, lOParchment.GetRawTextureData()[199 * 320 * 4]);

        var lONotes = lOPictures.GetNotes();
        Assert.Equal(new[] { new Vector2(5f, 10f), new Vector2(172f, 191f) }, lONotes.Select(lO => lO.TopLeft));
        // The text AB is two glyphs, each 4 pixels wide.
        Assert.Equal(8, lONotes[0].Texture.width);
        Assert.Contains(UWClassicLayout.Map.NoteColour.R, lONotes[0].Texture.GetRawTextureData());
        Texture2D lOFirst = lONotes[0].Texture;
        // An unchanged note reuses the same texture; editing its text rebuilds it at 12 pixels,
        // three glyphs wide.
        Assert.Same(lOFirst, lOPictures.GetNotes()[0].Texture);
        UWScene.GameUi.mOUWData.GetMapNotes(0)[0].Text = "ABC";
        Assert.Equal(12, lOPictures.GetNotes()[0].Texture.width);

        Assert.True(lOPictures.TryGetPlayerPixel(out Vector2 lOPixel));
        // Tile position 10.5 and 20.5 times 3 gives 31.5, and 192 minus 61.5 gives 130.5, measured
        // from the top.
        Assert.Equal(new Vector2(31.5f, 130.5f), lOPixel);
    }

    [Fact]
    public void BackKeysFallToTheFirstOpenSurfaceOfTheChainOncePerFrame()
    {
        GameFolder.Start(false);
        Host.Step();
        // No key has been pressed, so no owner takes back.
        Assert.False(UWBack.Takes(UWBackOwner.World));

        Host.Step();
        Keyboard.current.escapeKey.Press();
        Assert.True(UWBack.Takes(UWBackOwner.World));

        Host.Step();
        UWScene.GameUi.Map.IsMapVisible = true;
        UWKitRows.IsTyping = true;
        Keyboard.current.escapeKey.Press();
        Assert.True(UWBack.Takes(UWBackOwner.KitRows));
        // The one escape press goes to the first open surface in the chain, here the typing rows,
        // so the map is refused in that same frame.
        Assert.False(UWBack.Takes(UWBackOwner.Map));
        UWKitRows.IsTyping = false;
        // After the frame's key has been taken, KitRows keeps it even once typing ends.
        Assert.True(UWBack.Takes(UWBackOwner.KitRows));

        Host.Step();
        Keyboard.current.enterKey.Press();
        Assert.False(UWBack.Takes(UWBackOwner.Map, UWBackKey.Escape));
        // Enter counts only when Confirm is among the keys asked for.
        Assert.True(UWBack.Takes(UWBackOwner.Map, UWBackKey.Escape | UWBackKey.Confirm));

        // A modal page outranks the open map; the pad's east button counts as the controller's back.
        Host.Step();
        Gamepad.current.buttonEast.Press();
        UWPageInput.Consume();
        Assert.True(UWBack.Takes(UWBackOwner.Interaction, UWBackKey.Controller));
        UWScene.GameUi.Map.IsMapVisible = false;
    }
}
