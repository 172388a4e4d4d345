using System;
using System.IO;

namespace UWDataImport
{
  /// <summary>The data's FONT*.SYS fonts by use.</summary>
  public sealed class UWFonts
  {
    public enum FontType { AutomapLabels }

    /// <summary>The file of each type; the map labels take the small proportional font.</summary>
    private static readonly string[] msFiles = { "FONT4X5P.SYS" };
    private readonly string msData;

    public UWFonts(string psData)
    {
      msData = psData;
    }

    public UWFont Get(FontType peType)
    {
      return UWFont.Read(Path.Combine(msData, msFiles[(int)peType]));
    }
  }

  /// <summary>A FONT*.SYS font: six uint16 (1, bytes per glyph, space width, height, bytes per row, max width), then each glyph's rows, MSB first, and its width byte.</summary>
  public sealed class UWFont
  {
    private byte[] myData;
    private int miGlyphBytes;
    private int miRowBytes;
    private int miGlyphs;

    public int Height { get; private set; }
    public int SpaceWidth { get; private set; }

    /// <summary>The font of a file, or null when it is missing or not a font.</summary>
    public static UWFont Read(string psPath)
    {
      byte[] lyData = File.Exists(psPath) ? File.ReadAllBytes(psPath) : new byte[0];
      if (lyData.Length < 12 || BitConverter.ToUInt16(lyData, 0) != 1)
        return null;
      UWFont lOFont = new UWFont { myData = lyData, miGlyphBytes = BitConverter.ToUInt16(lyData, 2), SpaceWidth = BitConverter.ToUInt16(lyData, 4), Height = BitConverter.ToUInt16(lyData, 6), miRowBytes = BitConverter.ToUInt16(lyData, 8) };
      lOFont.miGlyphs = (lyData.Length - 12) / (lOFont.miGlyphBytes + 1);
      return lOFont;
    }

    /// <summary>The width of a character, 0 for one the font lacks.</summary>
    public int Width(char pcChar)
    {
      if (pcChar == ' ')
        return SpaceWidth;
      return pcChar < miGlyphs ? myData[12 + (pcChar * (miGlyphBytes + 1)) + miGlyphBytes] : 0;
    }

    /// <summary>Whether the glyph's pixel at column x of row y is set.</summary>
    public bool IsSet(char pcChar, int piX, int piY)
    {
      int liByte = (piY * miRowBytes) + (piX / 8);
      return pcChar != ' ' && pcChar < miGlyphs && liByte < miGlyphBytes && (myData[12 + (pcChar * (miGlyphBytes + 1)) + liByte] & (0x80 >> (piX % 8))) != 0;
    }

    /// <summary>The pixel width of a text: each glyph plus the spacing, and the padding once.</summary>
    public int MeasureText(string psText, int piSpacing, int piPadding)
    {
      int liWidth = piPadding;
      foreach (char lcChar in psText)
        liWidth += Width(lcChar) + piSpacing;
      return liWidth;
    }
  }
}
