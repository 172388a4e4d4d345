using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.Audio
{
  /// <summary>The data's SOUND folder: its effect records and VOC samples, one per data, cached.</summary>
  public sealed class UWSoundFolders
  {
    private static readonly Dictionary<DataImport, UWSoundFolders> msOFolders = new Dictionary<DataImport, UWSoundFolders>();
    private static readonly List<UWSoundsDat.Effect> msONoEffects = new List<UWSoundsDat.Effect>();
    private readonly Dictionary<int, UWVoc> mOVocs = new Dictionary<int, UWVoc>();

    public string Folder { get; private set; }
    public UWGame Game { get; private set; }
    public UWSoundsDat SoundsDat { get; private set; }
    public List<UWSoundsDat.Effect> Effects => SoundsDat != null ? SoundsDat.Effects : msONoEffects;

    /// <summary>The sound folder of the data, or null when it has none.</summary>
    public static UWSoundFolders Of(DataImport pOData)
    {
      if (!msOFolders.TryGetValue(pOData, out UWSoundFolders lOFolders))
      {
        string lsFolder = Path.Combine(pOData.Folder, "SOUND");
        lOFolders = Directory.Exists(lsFolder) ? new UWSoundFolders { Folder = lsFolder, Game = pOData.Game, SoundsDat = UWSoundsDat.Read(Path.Combine(lsFolder, "SOUNDS.DAT")) } : null;
        msOFolders[pOData] = lOFolders;
      }
      return lOFolders;
    }

    /// <summary>SOUND/NN.VOC of an effect, cached; null when missing.</summary>
    public UWVoc GetEffectVoc(int piEffect)
    {
      if (!mOVocs.TryGetValue(piEffect, out UWVoc lOVoc))
        mOVocs[piEffect] = lOVoc = UWVoc.Read(Path.Combine(Folder, piEffect.ToString("00") + ".VOC"));
      return lOVoc;
    }
  }

  /// <summary>SOUNDS.DAT in the plainest layout: six-byte records of note, velocity, duration, digital, volume and priority.</summary>
  public sealed class UWSoundsDat
  {
    public sealed class Effect
    {
      public int Note;
      public int Velocity;
      public int Duration;
      public int Digital;
      public int Volume;
      public int Priority;
    }

    public List<Effect> Effects { get; } = new List<Effect>();

    public static UWSoundsDat Read(string psPath)
    {
      if (!File.Exists(psPath))
        return null;
      byte[] lyData = File.ReadAllBytes(psPath);
      UWSoundsDat lOSounds = new UWSoundsDat();
      for (int liAt = 0; liAt + 6 <= lyData.Length; liAt += 6)
        lOSounds.Effects.Add(new Effect { Note = lyData[liAt], Velocity = lyData[liAt + 1], Duration = lyData[liAt + 2], Digital = lyData[liAt + 3], Volume = lyData[liAt + 4], Priority = lyData[liAt + 5] });
      return lOSounds;
    }

    /// <summary>A theme's name for the log; no title table is known, so it is named by number, with its piece file when asked.</summary>
    public static string MusicName(UWGame peGame, int piTheme, bool pbWithFile)
    {
      return peGame + " theme " + piTheme + (pbWithFile ? ", piece " + UWMusicSelector.GetFileNumber(piTheme) : "");
    }
  }

  /// <summary>A Creative Voice File: its type 1 blocks of 8-bit unsigned PCM.</summary>
  public sealed class UWVoc
  {
    public byte[] Samples { get; private set; }
    public int SampleRate { get; private set; }
    public bool IsLoaded => Samples.Length > 0;

    /// <summary>The file's samples, or null when it is missing.</summary>
    public static UWVoc Read(string psPath)
    {
      if (!File.Exists(psPath))
        return null;
      byte[] lyData = File.ReadAllBytes(psPath);
      UWVoc lOVoc = new UWVoc();
      List<byte> lOSamples = new List<byte>();
      // The header's size is at 20; each block is a type byte, a 24-bit length and its data; type 0 ends.
      int liAt = lyData.Length >= 22 ? BitConverter.ToUInt16(lyData, 20) : lyData.Length;
      while (liAt + 4 <= lyData.Length && lyData[liAt] != 0)
      {
        int liLength = lyData[liAt + 1] | (lyData[liAt + 2] << 8) | (lyData[liAt + 3] << 16);
        if (lyData[liAt] == 1 && liLength > 2 && liAt + 4 + liLength <= lyData.Length && lyData[liAt + 5] == 0)
        {
          lOVoc.SampleRate = 1000000 / (256 - lyData[liAt + 4]);
          lOSamples.AddRange(new ArraySegment<byte>(lyData, liAt + 6, liLength - 2));
        }
        liAt += 4 + liLength;
      }
      lOVoc.Samples = lOSamples.ToArray();
      return lOVoc;
    }
  }

  /// <summary>How a placed sound fades with distance.</summary>
  public static class UWSoundAttenuation
  {
    public const int HearingTiles = 16;

    /// <summary>The velocity plus delta, less a sixteenth of the velocity a tile; -1 beyond hearing range.</summary>
    public static int GetVolume(int piDistance, int piVelocity, int piDelta)
    {
      if (piDistance > HearingTiles)
        return -1;
      return Math.Max(0, piVelocity + piDelta - (piVelocity * piDistance / HearingTiles));
    }
  }
}
