using System.Collections.Generic;
using UnityEngine;
using UWDataImport;

/// <summary>The picture source of a map screen.</summary>
public interface IUWMinimapPictures
{
    Rect TilesRect { get; }
    Texture2D BuildTiles(bool pbPlayerMark = true);
    Texture2D GetParchment();
    List<UWAutomapPictures.Note> GetNotes();
    bool TryGetPlayerPixel(out Vector2 pOPixel);
}

/// <summary>The classic screen layout's fixed colours.</summary>
public static class UWClassicLayout
{
    public static class Map
    {
        /// <summary>The dark ink the map notes are written in.</summary>
        public static readonly (byte R, byte G, byte B, byte A) NoteColour = (0x40, 0x28, 0x10, 255);
    }
}

/// <summary>Makes engine textures from RGBA bytes.</summary>
public static class UWTextureFactory
{
    public static Texture2D Upload(byte[] pyRgba, int piWidth, int piHeight, FilterMode peFilter, TextureWrapMode peWrap, string psName, bool pbMipChain)
    {
        Texture2D lOTexture = new Texture2D(piWidth, piHeight, TextureFormat.RGBA32, pbMipChain) { filterMode = peFilter, wrapMode = peWrap, name = psName };
        Reupload(lOTexture, pyRgba);

        return lOTexture;
    }

    public static void Reupload(Texture2D pOTexture, byte[] pyRgba)
    {
        pOTexture.LoadRawTextureData(pyRgba);
        pOTexture.Apply();
    }

    /// <summary>A decoded bitmap as a texture, its rows turned bottom first as the engine keeps them.</summary>
    public static Texture2D FromTexture(UWTexture pOTexture, FilterMode peFilter, string psName, TextureWrapMode peWrap)
    {
        int liRow = pOTexture.Width * 4;
        byte[] lyRgba = new byte[pOTexture.Rgba.Length];

        for (int liY = 0; liY < pOTexture.Height; liY++)
        {
            System.Array.Copy(pOTexture.Rgba, liY * liRow, lyRgba, (pOTexture.Height - 1 - liY) * liRow, liRow);
        }

        return Upload(lyRgba, pOTexture.Width, pOTexture.Height, peFilter, peWrap, psName, false);
    }
}

/// <summary>Textures of text drawn with a game font.</summary>
public static class UWTextTextures
{
    public sealed class Handle
    {
        public Texture2D Texture;
    }

    /// <summary>Draws the lines, line i in colour i (the last colour for the rest), into a texture of the given width.</summary>
    public static Handle Acquire(UWFont pOFont, string[] psLines, int piWidth, Color32[] pOColours)
    {
        if (pOFont == null || piWidth <= 0 || pOFont.Height <= 0 || psLines.Length == 0)
        {
            return null;
        }

        int liHeight = pOFont.Height * psLines.Length;
        byte[] lyRgba = new byte[piWidth * liHeight * 4];

        for (int liLine = 0; liLine < psLines.Length; liLine++)
        {
            Color32 lOColour = pOColours[Mathf.Min(liLine, pOColours.Length - 1)];
            int liX = 0;

            foreach (char lcChar in psLines[liLine])
            {
                int liGlyphWidth = pOFont.Width(lcChar);

                for (int liPixel = 0; liPixel < pOFont.Height * liGlyphWidth; liPixel++)
                {
                    int liGlyphX = liPixel % liGlyphWidth;
                    int liGlyphY = liPixel / liGlyphWidth;

                    if (liX + liGlyphX < piWidth && pOFont.IsSet(lcChar, liGlyphX, liGlyphY))
                    {
                        // Rows are kept bottom first, so the first line's top row is the last.
                        int liAt = ((((liHeight - 1 - (liLine * pOFont.Height) - liGlyphY) * piWidth) + liX + liGlyphX) * 4);
                        lyRgba[liAt] = lOColour.r;
                        lyRgba[liAt + 1] = lOColour.g;
                        lyRgba[liAt + 2] = lOColour.b;
                        lyRgba[liAt + 3] = lOColour.a;
                    }
                }

                liX += liGlyphWidth;
            }
        }

        return new Handle { Texture = UWTextureFactory.Upload(lyRgba, piWidth, liHeight, FilterMode.Point, TextureWrapMode.Clamp, "UWTextTextures", false) };
    }

    /// <summary>Frees the handle's texture.</summary>
    public static void Release(Handle pOHandle)
    {
        Object.Destroy(pOHandle.Texture);
        pOHandle.Texture = null;
    }
}
