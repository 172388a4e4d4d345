using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UWDataImport
{
  /// <summary>The data's bitmap files by type, drawn in palette 0 of PALS.DAT.</summary>
  public sealed class UWTextures
  {
    private const int ScreenWidth = 320;
    private const int ScreenHeight = 200;
    private readonly string msData;

    public Dictionary<UWTexture.TextureTypes, List<string>> BitmapFiles { get; } = new Dictionary<UWTexture.TextureTypes, List<string>>();

    public UWTextures(string psData)
    {
      msData = psData;
      List<string> lOScreens = Directory.Exists(psData) ? Directory.GetFiles(psData, "*.BYT").OrderBy(ls => ls, StringComparer.Ordinal).ToList() : new List<string>();
      if (lOScreens.Count > 0)
        BitmapFiles[UWTexture.TextureTypes.ScreenRes] = lOScreens;
    }

    /// <summary>Bitmap i of a type as RGBA, or null when it or the palette is missing.</summary>
    public UWTexture GetTextureByType(UWTexture.TextureTypes peType, int piIndex)
    {
      string lsPals = Path.Combine(msData, "PALS.DAT");
      if (!BitmapFiles.TryGetValue(peType, out List<string> lOFiles) || piIndex < 0 || piIndex >= lOFiles.Count || !File.Exists(lsPals))
        return null;
      byte[] lyPals = File.ReadAllBytes(lsPals);
      byte[] lyPixels = File.ReadAllBytes(lOFiles[piIndex]);
      if (lyPals.Length < 768 || lyPixels.Length < ScreenWidth * ScreenHeight)
        return null;
      UWTexture lOTexture = new UWTexture { Width = ScreenWidth, Height = ScreenHeight, Rgba = new byte[ScreenWidth * ScreenHeight * 4] };
      for (int liPixel = 0; liPixel < ScreenWidth * ScreenHeight; liPixel++)
      {
        // The palette holds 6-bit values, so each is scaled by 4.
        for (int liChannel = 0; liChannel < 3; liChannel++)
          lOTexture.Rgba[(4 * liPixel) + liChannel] = (byte)(lyPals[(3 * lyPixels[liPixel]) + liChannel] * 4);
        lOTexture.Rgba[(4 * liPixel) + 3] = 255;
      }
      return lOTexture;
    }
  }

  /// <summary>A decoded bitmap: RGBA bytes, rows from the top.</summary>
  public sealed class UWTexture
  {
    public enum TextureTypes { ScreenRes }

    public int Width;
    public int Height;
    public byte[] Rgba;
  }
}
