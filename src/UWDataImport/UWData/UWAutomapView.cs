using System;
using System.Collections.Generic;
using System.Linq;

namespace UWDataImport.UWData
{
  /// <summary>Composes a level's automap grid: 64 by 64 tiles, 3 pixels a tile, north up.</summary>
  public static class UWAutomapView
  {
    public const int TilePixels = 3;
    public const int GridSize = UWLevel.Size * TilePixels;
    private static readonly byte[] myFloor = { 0x9C, 0x7C, 0x50 };
    private static readonly byte[] myMark = { 0xE0, 0x20, 0x20 };

    /// <summary>Fills the RGBA buffer, rows from the bottom: seen open tiles in speckled floor, diagonals half, the rest clear, the mark on the player's tile.</summary>
    public static void Compose(byte[] pyRgba, DataImport pOData, int piLevel, uint piSeed, float[,] pfFilter, bool pbMark, int piX, int piY)
    {
      Array.Clear(pyRgba, 0, pyRgba.Length);
      UWLevel lOLevel = pOData != null && piLevel >= 0 && piLevel < pOData.Levels.Count ? pOData.Levels[piLevel] : null;
      for (int liPixel = 0; liPixel < GridSize * GridSize; liPixel++)
      {
        int liCol = liPixel % GridSize;
        int liRow = liPixel / GridSize;
        int liTile = (liRow / TilePixels * UWLevel.Size) + (liCol / TilePixels);
        float lfShade = 1f;
        byte[] lyColour = myMark;
        if (!pbMark || liCol / TilePixels != piX || liRow / TilePixels != piY)
        {
          if (lOLevel == null || lOLevel.Seen[liTile] == 0 || !fOpen(lOLevel.Types[liTile], liCol % TilePixels, liRow % TilePixels))
            continue;
          lyColour = myFloor;
          // The speckle darkens one pixel in four, hashed from the seed, level and pixel.
          uint liHash = unchecked((piSeed ^ ((uint)piLevel * 0x9E3779B9u) ^ ((uint)liPixel * 0x85EBCA6Bu)) * 0xC2B2AE35u);
          lfShade = (liHash >> 29) % 4 == 0 ? 0.8f : 1f;
        }
        for (int liChannel = 0; liChannel < 3; liChannel++)
        {
          float lfValue = 0f;
          for (int liFrom = 0; liFrom < 3; liFrom++)
            lfValue += (pfFilter == null ? (liFrom == liChannel ? 1f : 0f) : pfFilter[liChannel, liFrom]) * lyColour[liFrom] * lfShade;
          pyRgba[(4 * liPixel) + liChannel] = (byte)Math.Min(255f, Math.Max(0f, lfValue));
        }
        pyRgba[(4 * liPixel) + 3] = 255;
      }
    }

    /// <summary>Whether a tile type is open at cell pixel (u east, v north); diagonals 2-5 are open to the SE, SW, NE and NW.</summary>
    private static bool fOpen(byte pyType, int piU, int piV)
    {
      switch (pyType)
      {
        case 0: return false;
        case 2: return piU >= piV;
        case 3: return piU + piV <= 2;
        case 4: return piU + piV >= 2;
        case 5: return piU <= piV;
        default: return true;
      }
    }

    /// <summary>The centre of a tile's cell, in pixels from the grid's top-left.</summary>
    public static void PlayerPixel(int piX, int piY, out float pfX, out float pfY)
    {
      pfX = (piX * TilePixels) + (TilePixels / 2f);
      pfY = ((UWLevel.Size - 1 - piY) * TilePixels) + (TilePixels / 2f);
    }

    public static uint SeedFrom(int piValue) => unchecked((uint)piValue * 2654435761u);
  }

  /// <summary>The colour-vision setting.</summary>
  public static class UWColourVision
  {
    /// <summary>The filter in force, a 3x3 matrix over RGB, or null for none.</summary>
    public static float[,] Filter;
  }

  /// <summary>Where the map notes show on the grid.</summary>
  public static class UWMapNotesModel
  {
    /// <summary>A note placed on the grid, from its top-left.</summary>
    public sealed class ShownNote
    {
      public string Text;
      public int Width;
      public int Left;
      public int Top;
    }

    /// <summary>A key that changes when the level or any of its notes changes.</summary>
    public static string Key(int piLevel, List<UWLevel.MapNote> pONotes)
    {
      return piLevel + ":" + (pONotes == null ? "" : string.Join("\n", pONotes.Select(lO => lO.X + "," + lO.Y + "," + lO.Text)));
    }

    /// <summary>Places each note at its pixel, moved in so that it stays inside the grid.</summary>
    public static void Layout(List<UWLevel.MapNote> pONotes, Func<string, int> pOMeasure, List<ShownNote> pOShown)
    {
      pOShown.Clear();
      foreach (UWLevel.MapNote lONote in pONotes)
      {
        int liWidth = pOMeasure(lONote.Text);
        pOShown.Add(new ShownNote { Text = lONote.Text, Width = liWidth, Left = Math.Min(Math.Max(lONote.X, 0), Math.Max(0, UWAutomapView.GridSize - liWidth)), Top = Math.Min(Math.Max(lONote.Y, 0), UWAutomapView.GridSize - 1) });
      }
    }
  }
}
