using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UWDataImport
{
  /// <summary>A game folder's data: its game, profile, levels, bitmaps and fonts; missing files give empty parts.</summary>
  public sealed class DataImport
  {
    public DataImport(string psFolder)
    {
      Folder = psFolder;
      Game = File.Exists(Path.Combine(psFolder, "UW2.EXE")) ? UWGame.UW2 : UWGame.UW1;
      GameData = new UWGameData { Profile = new UWGameProfile(Game) };
      string lsData = Path.Combine(psFolder, "DATA");
      Levels = UWLevel.ReadArk(Path.Combine(lsData, "LEV.ARK"), Game == UWGame.UW2 ? 80 : 9);
      Textures = new UWTextures(lsData);
      Fonts = new UWFonts(lsData);
    }

    public string Folder { get; }
    public UWGame Game { get; }
    public UWGameData GameData { get; }
    public List<UWLevel> Levels { get; }
    public UWTextures Textures { get; }
    public UWFonts Fonts { get; }

    /// <summary>The notes written on a level's map, or null for a level the data lacks.</summary>
    public List<UWLevel.MapNote> GetMapNotes(int piLevel)
    {
      return piLevel >= 0 && piLevel < Levels.Count ? Levels[piLevel].Notes : null;
    }
  }

  /// <summary>One level of LEV.ARK: its tile types, seen flags and map notes, row 0 the south edge.</summary>
  public sealed class UWLevel
  {
    public const int Size = 64;

    /// <summary>A note on the map, at map pixels.</summary>
    public sealed class MapNote
    {
      public int X;
      public int Y;
      public string Text;
    }

    /// <summary>0 solid, 1 open, 2-5 diagonal, 6-9 slopes.</summary>
    public readonly byte[] Types = new byte[Size * Size];
    /// <summary>Non-zero where the player has seen the tile.</summary>
    public readonly byte[] Seen = new byte[Size * Size];
    public readonly List<MapNote> Notes = new List<MapNote>();

    /// <summary>Reads the levels of a LEV.ARK; the notes block holds uint16 count, then per note uint16 x, uint16 y and NUL-ended text.</summary>
    public static List<UWLevel> ReadArk(string psPath, int piLevels)
    {
      List<UWLevel> lOLevels = new List<UWLevel>();
      byte[] lyArk = File.Exists(psPath) ? File.ReadAllBytes(psPath) : new byte[0];
      int liCount = lyArk.Length >= 2 ? BitConverter.ToUInt16(lyArk, 0) : 0;
      for (int liLevel = 0; liLevel < piLevels && liLevel < liCount; liLevel++)
      {
        UWLevel lOLevel = new UWLevel();
        int liAt = fBlock(lyArk, liCount, liLevel, Size * Size * 4);
        for (int liTile = 0; liAt > 0 && liTile < Size * Size; liTile++)
          lOLevel.Types[liTile] = (byte)(lyArk[liAt + (4 * liTile)] & 0x0F);
        liAt = fBlock(lyArk, liCount, liCount - (2 * piLevels) + liLevel, Size * Size);
        if (liAt > 0)
          Array.Copy(lyArk, liAt, lOLevel.Seen, 0, Size * Size);
        liAt = fBlock(lyArk, liCount, liCount - piLevels + liLevel, 2);
        for (int liNote = liAt > 0 ? BitConverter.ToUInt16(lyArk, liAt) : 0, liPos = liAt + 2; liNote > 0 && liPos + 4 < lyArk.Length; liNote--)
        {
          int liEnd = Array.IndexOf(lyArk, (byte)0, liPos + 4);
          if (liEnd < 0)
            liEnd = lyArk.Length;
          lOLevel.Notes.Add(new MapNote { X = BitConverter.ToUInt16(lyArk, liPos), Y = BitConverter.ToUInt16(lyArk, liPos + 2), Text = Encoding.ASCII.GetString(lyArk, liPos + 4, liEnd - liPos - 4) });
          liPos = liEnd + 1;
        }
        lOLevels.Add(lOLevel);
      }
      return lOLevels;
    }

    /// <summary>Where a block starts, or 0 when it is empty or runs past the file.</summary>
    private static int fBlock(byte[] pyArk, int piCount, int piBlock, int piLength)
    {
      if (piBlock < 0 || piBlock >= piCount || 6 + (4 * piBlock) > pyArk.Length)
        return 0;
      long llAt = BitConverter.ToUInt32(pyArk, 2 + (4 * piBlock));
      return llAt + piLength <= pyArk.Length ? (int)llAt : 0;
    }
  }
}
