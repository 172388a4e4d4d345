using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>Writes a small game folder, a few bytes a file, and starts the game on it as the host would.</summary>
internal static class GameFolder
{
    /// <summary>The seen tiles of level 0: three open ones from (10, 20) east, then a diagonal.</summary>
    public static readonly int[] SeenTiles = { (20 * 64) + 10, (20 * 64) + 11, (20 * 64) + 12, (20 * 64) + 13 };

    public static UWGameStart Start(bool pbUw2, byte pyPlayerLevel = 1)
    {
        string lsFolder = Path.Combine(Path.GetTempPath(), "uw" + Guid.NewGuid().ToString("N"));
        int liLevels = pbUw2 ? 80 : 9;
        byte[] lyMap = new byte[64 * 64 * 4];
        byte[] lySeen = new byte[64 * 64];

        for (int liTile = 0; liTile < SeenTiles.Length; liTile++)
        {
            lyMap[SeenTiles[liTile] * 4] = (byte)(liTile < 3 ? 1 : 2);
            lySeen[SeenTiles[liTile]] = 1;
        }

        byte[] lyNotes = Encoding.Latin1.GetBytes("\x02\0\x05\0\x0A\0AB\0\xBE\0\x2C\x01HELLO\0");
        fWrite(lsFolder, "DATA/LEV.ARK", fArk(3 * liLevels, (0, lyMap), (liLevels, lySeen), (2 * liLevels, lyNotes)));
        byte[] lyPals = new byte[768];
        lyPals[3] = 63;
        fWrite(lsFolder, "DATA/PALS.DAT", lyPals);
        byte[] lyScreen = new byte[320 * 200];
        lyScreen[0] = 1;
        fWrite(lsFolder, "DATA/A.BYT", lyScreen);
        fWrite(lsFolder, "DATA/B.BYT", new byte[320 * 200]);
        // Each glyph is 4 pixels wide and its five rows are filled; the space is 3 wide.
        fWrite(lsFolder, "DATA/FONT4X5P.SYS", new byte[] { 1, 0, 5, 0, 3, 0, 5, 0, 1, 0, 4, 0 }.Concat(Enumerable.Repeat(new byte[] { 0xF0, 0xF0, 0xF0, 0xF0, 0xF0, 4 }, 128).SelectMany(ly => ly)).ToArray());
        // Effect 0 the water, 1 digital at volume 64, 2 on the mixer path.
        fWrite(lsFolder, "SOUND/SOUNDS.DAT", new byte[] { 60, 100, 60, 0, 100, 10, 64, 100, 60, 1, 64, 10, 67, 100, 60, 0, 100, 10 });
        fWrite(lsFolder, "SOUND/01.VOC", fVoc());
        fWrite(lsFolder, "SOUND/100.VOC", fVoc());

        for (int liPiece = 1; liPiece <= 6; liPiece++)
        {
            // One note of 120 ticks: a piece of one second.
            fWrite(lsFolder, "SOUND/UW0" + liPiece + ".XMI", Encoding.Latin1.GetBytes("FORM\0\0\0\0XMIDEVNT\0\0\0\x07").Concat(new byte[] { 0x90, 60, 100, 120, 0xFF, 0x2F, 0 }).ToArray());
        }

        if (pbUw2)
        {
            fWrite(lsFolder, "UW2.EXE", new byte[1]);
            fWrite(lsFolder, "SAVE1/PLAYER.DAT", new[] { pyPlayerLevel });
        }

        UWGameStart lOStart = new GameObject("Start").AddComponent<UWGameStart>();
        lOStart.DataFolder = lsFolder;
        lOStart.Start();

        return lOStart;
    }

    /// <summary>The mixer's sources: digital, effect, music, then the held and instrument loops.</summary>
    public static AudioSource[] Sources => UWAudioMixer.Instance.gameObject.GetComponents<AudioSource>();

    private static void fWrite(string psFolder, string psName, byte[] pyData)
    {
        string lsPath = Path.Combine(psFolder, psName);
        Directory.CreateDirectory(Path.GetDirectoryName(lsPath));
        File.WriteAllBytes(lsPath, pyData);
    }

    /// <summary>An ark of the given block count holding the given blocks.</summary>
    private static byte[] fArk(int piCount, params (int, byte[])[] pOBlocks)
    {
        MemoryStream lOArk = new MemoryStream();
        lOArk.Write(BitConverter.GetBytes((ushort)piCount));
        lOArk.Write(new byte[4 * piCount]);

        foreach ((int liBlock, byte[] lyData) in pOBlocks)
        {
            long llAt = lOArk.Position;
            lOArk.Position = 2 + (4 * liBlock);
            lOArk.Write(BitConverter.GetBytes((uint)llAt));
            lOArk.Position = llAt;
            lOArk.Write(lyData);
        }

        return lOArk.ToArray();
    }

    /// <summary>A voice file of one second of 8000 Hz samples.</summary>
    private static byte[] fVoc()
    {
        byte[] lyBlock = { 1, 0x42, 0x1F, 0, 131, 0 };

        return Encoding.Latin1.GetBytes("Creative Voice File\x1A\x1A\0\x0A\x01\0\0").Concat(lyBlock).Concat(Enumerable.Repeat((byte)200, 8000)).Concat(new byte[1]).ToArray();
    }
}
