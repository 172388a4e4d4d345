using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The picture source for <see cref="UWMapScreenUw2"/>: the tile grid composed from the level
/// data, the parchment backdrop from the screen bitmaps, and the level's map notes, each as a
/// texture.
/// </summary>
public sealed class UWAutomapPictures : IUWMinimapPictures
{
    // The colour player notes are drawn in, from the classic layout.
    internal static readonly Color32 NoteColour = new Color32(
        UWClassicLayout.Map.NoteColour.R,
        UWClassicLayout.Map.NoteColour.G,
        UWClassicLayout.Map.NoteColour.B,
        UWClassicLayout.Map.NoteColour.A);

    /// <summary>
    /// The game UI whose data, character and level the pictures are drawn from.
    /// </summary>
    private readonly UWGameUI mOUi;

    internal UWAutomapPictures(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    /// <summary>
    /// Where the tile grid lands inside the frame.
    /// </summary>
    internal static Vector2 TilesTopLeft => new Vector2(7f, 4f);

    /// <summary>
    /// With the top-left at (7, 4) and side 192, the grid spans x 7..199 and y 4..196 within the
    /// frame.
    /// </summary>
    public Rect TilesRect => new Rect(TilesTopLeft.x, TilesTopLeft.y, TilesSize, TilesSize);

    /// <summary>
    /// One map note for the canvas to paint: its text texture and where it is placed.
    /// </summary>
    public struct Note
    {
        public Texture2D Texture;
        public Vector2 TopLeft;
    }

    private UWLevelLoader mOLevelLoader;

    /// <summary>
    /// The composed tile pixels, one buffer per player-mark setting.
    /// </summary>
    private readonly byte[][] myTiles = new byte[2][];
    /// <summary>
    /// Index 0 is without the player mark and index 1 is with it, matching myTiles.
    /// </summary>
    private readonly Texture2D[] mOTiles = new Texture2D[2];
    private Texture2D mOParchment;

    /// <summary>
    /// The key of the note set last built. GetNotes rebuilds only when it changes.
    /// </summary>
    private string msNotesKey;
    private readonly List<Note> mONotes = new List<Note>();
    private readonly List<UWTextTextures.Handle> mONoteTexts = new List<UWTextTextures.Handle>();
    private readonly List<UWMapNotesModel.ShownNote> mOLayout = new List<UWMapNotesModel.ShownNote>();

    /// <summary>
    /// The loader is cached once found. While the scene has none, each call looks again.
    /// </summary>
    private bool fEnsureLevelLoader()
    {
        if (mOLevelLoader == null)
        {
            mOLevelLoader = UWScene.LevelLoader;
        }

        return mOLevelLoader != null;
    }

    /// <summary>
    /// Composes a level's 192x192 RGBA grid into a caller buffer — what
    /// <see cref="BuildTiles"/> uploads.
    /// </summary>
    internal bool Compose(byte[] pyRgba, int piLevelIndex, bool pbPlayerMark)
    {
        if (!fEnsureLevelLoader())
        {
            return false;
        }

        // The mark is drawn only on the level the player stands on, and only when there is a
        // character.
        bool lbMark = pbPlayerMark && mOUi.mCharacter != null && piLevelIndex == mOLevelLoader.CurrentLevelIndex;
        // Without a mark the default tile is passed, and the composer ignores it because lbMark is
        // false.
        UWTilePos lOPlayer = lbMark ? mOLevelLoader.WorldPositionToTile(mOUi.mCharacter.transform.position) : default(UWTilePos);

        // msSeed is fixed for the process, so every compose of a level draws the same pattern.
        UWAutomapView.Compose(pyRgba, mOUi.mOUWData, piLevelIndex, msSeed, UWColourVision.Filter, lbMark, lOPlayer.X, lOPlayer.Y);

        return true;
    }

    /// <summary>
    /// The current level's tile grid as a texture. Built once per player-mark setting,
    /// uploaded once, then overwritten in place.
    /// </summary>
    /// <param name="pbPlayerMark">Whether the player's mark is drawn.</param>
    public Texture2D BuildTiles(bool pbPlayerMark = true)
    {
        if (!fEnsureLevelLoader())
        {
            return null;
        }

        int liIndex = pbPlayerMark ? 1 : 0;

        if (myTiles[liIndex] == null)
        {
            // 192 × 192 × 4 bytes is 147,456 bytes of RGBA, allocated once per mark setting and
            // reused.
            myTiles[liIndex] = new byte[TilesSize * TilesSize * 4];
        }

        // Compose cannot fail here because the loader was just ensured.
        Compose(myTiles[liIndex], mOLevelLoader.CurrentLevelIndex, pbPlayerMark);

        //- One texture per mark state, each uploaded once and overwritten in place.
        if (mOTiles[liIndex] == null)
        {
            mOTiles[liIndex] = UWTextureFactory.Upload(myTiles[liIndex], TilesSize, TilesSize,
                FilterMode.Point, TextureWrapMode.Clamp, "UWAutomapPictures tiles", false);
        }
        else
        {
            UWTextureFactory.Reupload(mOTiles[liIndex], myTiles[liIndex]);
        }

        return mOTiles[liIndex];
    }

    /// <summary>
    /// The parchment backdrop from the screen bitmaps, uploaded once.
    /// </summary>
    public Texture2D GetParchment()
    {
        // Once built the parchment is returned as is. Without data the cached value, possibly
        // null, is returned.
        if (mOParchment != null || mOUi.mOUWData == null)
        {
            return mOParchment;
        }

        // Entry 0 of the ScreenRes bitmaps. If it is missing, null is returned and the lookup is
        // tried again on the next call.
        UWTexture lOTexture = mOUi.mOUWData.Textures.BitmapFiles.ContainsKey(UWTexture.TextureTypes.ScreenRes) ?
            mOUi.mOUWData.Textures.GetTextureByType(UWTexture.TextureTypes.ScreenRes, 0) : null;

        if (lOTexture == null)
        {
            return null;
        }

        mOParchment = UWTextureFactory.FromTexture(lOTexture, FilterMode.Point, "UWAutomapPictures parchment", TextureWrapMode.Clamp);

        return mOParchment;
    }

    /// <summary>
    /// The level's map notes, each as its text in the note colour, placed where the note layout
    /// puts them. Rebuilt when the level or its note set changes; otherwise returned as built.
    /// </summary>
    public List<Note> GetNotes()
    {
        if (!fEnsureLevelLoader() || mOUi.mOUWData == null)
        {
            return mONotes;
        }

        int liLevel = mOLevelLoader.CurrentLevelIndex;
        List<UWLevel.MapNote> lONotes = mOUi.mOUWData.GetMapNotes(liLevel);
        string lsKey = UWMapNotesModel.Key(liLevel, lONotes);

        // An unchanged key returns the same list instance. A rebuild clears and refills that same
        // list, so holders see the change.
        if (lsKey == msNotesKey)
        {
            return mONotes;
        }

        // The key is stored before the font and notes checks, so a missing font is not retried
        // until the note set changes.
        msNotesKey = lsKey;

        // Text handles from the previous build are released before the lists are cleared, or their
        // textures would be lost.
        foreach (UWTextTextures.Handle lOOld in mONoteTexts)
        {
            UWTextTextures.Release(lOOld);
        }

        mONoteTexts.Clear();
        mONotes.Clear();

        UWFont lOFont = mOUi.mOUWData.Fonts.Get(UWFonts.FontType.AutomapLabels);

        if (lONotes == null || lOFont == null)
        {
            return mONotes;
        }

        UWMapNotesModel.Layout(lONotes, lsText => MeasureNote(lOFont, lsText), mOLayout);

        foreach (UWMapNotesModel.ShownNote lONote in mOLayout)
        {
            UWTextTextures.Handle lOText = UWTextTextures.Acquire(lOFont, new string[] { lONote.Text }, lONote.Width, new Color32[] { NoteColour });

            // A note whose text texture cannot be acquired is skipped. The remaining notes still
            // show.
            if (lOText == null)
            {
                continue;
            }

            mONoteTexts.Add(lOText);
            mONotes.Add(new Note { Texture = lOText.Texture, TopLeft = new Vector2(lONote.Left, lONote.Top) });
        }

        return mONotes;
    }

    /// <summary>
    /// The width of a note's text in the given font.
    /// </summary>
    internal static int MeasureNote(UWFont pOFont, string psText)
    {
        // A null font measures 0.
        return pOFont != null ? pOFont.MeasureText(psText, 0, 0) : 0;
    }

    /// <summary>
    /// Where the player's pixel lands in the map's projection, for the canvas mark.
    /// </summary>
    public bool TryGetPlayerPixel(out Vector2 pOPixel)
    {
        pOPixel = Vector2.zero;

        if (!fEnsureLevelLoader() || mOUi.mCharacter == null)
        {
            return false;
        }

        UWTilePos lOPlayer = mOLevelLoader.WorldPositionToTile(mOUi.mCharacter.transform.position);

        UWAutomapView.PlayerPixel(lOPlayer.X, lOPlayer.Y, out float lfX, out float lfY);

        pOPixel = new Vector2(lfX, lfY);

        return true;
    }

    /// <summary>
    /// The size of the automap's tile grid, in pixels.
    /// </summary>
    internal const int TilesSize = 192;

    /// <summary>
    /// The pixels per tile on the grid.
    /// </summary>
    internal const int TilePixels = 3;

    /// <summary>
    /// The seed handed to the automap composer.
    /// </summary>
    private static readonly uint msSeed = UWAutomapView.SeedFrom(System.Environment.TickCount);
}
