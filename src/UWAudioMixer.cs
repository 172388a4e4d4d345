using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UWDataImport;
using UWDataImport.Audio;

/// <summary>
/// Plays the game's sound on the engine's audio sources: digital samples, tone effects, held loops,
/// instrument notes and music pieces. Tones are plain sines for every instrument program.
/// </summary>
public sealed class UWAudioMixer : MonoBehaviour
{
    private const int ToneRate = 11025;
    private const float TicksPerSecond = 120f;
    private UWSoundFolders mOFolder;
    private AudioSource mODigital;
    private AudioSource mOEffect;
    private AudioSource mOMusic;
    private int miDigitalPriority;
    private int miLastHeld;
    private bool mbInstrument;
    private readonly Dictionary<int, AudioSource> mOHeld = new Dictionary<int, AudioSource>();
    private readonly Dictionary<int, AudioSource> mONotes = new Dictionary<int, AudioSource>();

    public static UWAudioMixer Instance { get; private set; }

    /// <summary>Moves on each time a digital sound starts.</summary>
    public int DigitalToken { get; private set; }

    public bool IsReady => mOFolder != null;

    public bool IsMusicPlaying => mOMusic.isPlaying;

    /// <summary>Makes the mixer once and binds the data's sound folder.</summary>
    public static void Ensure(DataImport pOData)
    {
        if (Instance == null)
        {
            Instance = new GameObject("UWAudioMixer").AddComponent<UWAudioMixer>();
        }

        Instance.mOFolder = UWSoundFolders.Of(pOData);
    }

    private void Awake()
    {
        mODigital = gameObject.AddComponent<AudioSource>();
        mOEffect = gameObject.AddComponent<AudioSource>();
        mOMusic = gameObject.AddComponent<AudioSource>();
    }

    private void Update()
    {
        UWAudioService.FollowDigitalSource();
    }

    /// <summary>Plays 8-bit unsigned samples unless a sound of higher priority still sounds.</summary>
    public bool PlayDigitalEffect(byte[] pySamples, int piRate, float pfGain, int piPriority)
    {
        if (mODigital.isPlaying && miDigitalPriority > piPriority)
        {
            return false;
        }

        float[] lfData = new float[pySamples.Length];

        for (int liSample = 0; liSample < lfData.Length; liSample++)
        {
            lfData[liSample] = (pySamples[liSample] - 128) / 128f;
        }

        fPlay(mODigital, fClip(lfData, piRate), pfGain, false);
        miDigitalPriority = piPriority;
        DigitalToken++;

        return true;
    }

    /// <summary>Sets the volume of the sounding digital sound; false once the token is no longer it.</summary>
    public bool SetDigitalVolume(int piToken, float pfVolume)
    {
        if (piToken != DigitalToken || !mODigital.isPlaying)
        {
            return false;
        }

        mODigital.volume = pfVolume;

        return true;
    }

    /// <summary>Plays an effect's tone on the effect source.</summary>
    public void PlayEffect(UWSoundsDat.Effect pOEffect, int piVelocityOffset)
    {
        fPlay(mOEffect, fEffectClip(pOEffect, piVelocityOffset), 1f, false);
    }

    /// <summary>Loops an effect's tone until stopped; returns its id.</summary>
    public int StartHeldEffect(UWSoundsDat.Effect pOEffect, int piVelocityOffset)
    {
        mOHeld[++miLastHeld] = gameObject.AddComponent<AudioSource>();
        fPlay(mOHeld[miLastHeld], fEffectClip(pOEffect, piVelocityOffset), 1f, true);

        return miLastHeld;
    }

    public bool IsHeldEffectPlaying(int piId) => mOHeld.TryGetValue(piId, out AudioSource lOSource) && lOSource.isPlaying;

    public void StopHeldEffect(int piId) => fStop(mOHeld, piId);

    /// <summary>Begins an instrument session; every program sounds as a plain tone.</summary>
    public void BeginInstrument(int piProgram)
    {
        mbInstrument = true;
    }

    /// <summary>Sounds a note of the session until it is stopped.</summary>
    public void PlayInstrumentNote(int piNote)
    {
        if (!mbInstrument || mONotes.ContainsKey(piNote))
        {
            return;
        }

        float[] lfData = new float[ToneRate];
        fAddTone(lfData, 0, piNote, lfData.Length, 0.5f);
        mONotes[piNote] = gameObject.AddComponent<AudioSource>();
        fPlay(mONotes[piNote], fClip(lfData, ToneRate), 1f, true);
    }

    public void StopInstrumentNote(int piNote) => fStop(mONotes, piNote);

    /// <summary>Stops every note and ends the session.</summary>
    public void EndInstrument()
    {
        foreach (int liNote in new List<int>(mONotes.Keys))
        {
            fStop(mONotes, liNote);
        }

        mbInstrument = false;
    }

    /// <summary>Plays the tones of the piece file SOUND/UWnn.XMI, in place of any piece playing.</summary>
    public void PlayPiece(UWSoundFolders pOFolder, int piFile)
    {
        mOMusic.Stop();
        string lsPath = pOFolder != null ? Path.Combine(pOFolder.Folder, "UW" + piFile.ToString("00") + ".XMI") : "";
        List<int[]> lONotes = File.Exists(lsPath) ? fReadXmi(File.ReadAllBytes(lsPath)) : new List<int[]>();
        int liEnd = 0;

        foreach (int[] liNote in lONotes)
        {
            liEnd = Mathf.Max(liEnd, liNote[0] + liNote[3]);
        }

        if (liEnd == 0)
        {
            return;
        }

        float[] lfData = new float[(int)(liEnd * ToneRate / TicksPerSecond)];

        foreach (int[] liNote in lONotes)
        {
            fAddTone(lfData, (int)(liNote[0] * ToneRate / TicksPerSecond), liNote[1], (int)(liNote[3] * ToneRate / TicksPerSecond), liNote[2] / 508f);
        }

        fPlay(mOMusic, fClip(lfData, ToneRate), 1f, false);
    }

    public void StopMusic() => mOMusic.Stop();

    /// <summary>
    /// The note-ons of an XMI's EVNT chunk as (tick, note, velocity, duration). A byte below 0x80 adds
    /// its ticks; note-ons carry their duration as a variable-length number.
    /// </summary>
    private static List<int[]> fReadXmi(byte[] pyData)
    {
        List<int[]> lONotes = new List<int[]>();
        int liAt = 0;

        while (liAt + 8 <= pyData.Length && !(pyData[liAt] == 'E' && pyData[liAt + 1] == 'V' && pyData[liAt + 2] == 'N' && pyData[liAt + 3] == 'T'))
        {
            liAt++;
        }

        if (liAt + 8 > pyData.Length)
        {
            return lONotes;
        }

        int liEnd = Mathf.Min(pyData.Length, liAt + 8 + ((pyData[liAt + 4] << 24) | (pyData[liAt + 5] << 16) | (pyData[liAt + 6] << 8) | pyData[liAt + 7]));
        int liTick = 0;

        for (liAt += 8; liAt + 2 < liEnd;)
        {
            int liStatus = pyData[liAt++];

            if (liStatus < 0x80)
            {
                liTick += liStatus;
            }
            else if (liStatus == 0xFF && pyData[liAt] == 0x2F)
            {
                break;
            }
            else if (liStatus == 0xFF || liStatus == 0xF0 || liStatus == 0xF7)
            {
                liAt += liStatus == 0xFF ? 1 : 0;
                int liLength = fNumber(pyData, ref liAt);
                liAt += liLength;
            }
            else if ((liStatus & 0xF0) == 0x90)
            {
                int[] liNote = { liTick, pyData[liAt], pyData[liAt + 1], 0 };
                liAt += 2;
                liNote[3] = fNumber(pyData, ref liAt);

                if (liNote[2] > 0)
                {
                    lONotes.Add(liNote);
                }
            }
            else
            {
                liAt += (liStatus & 0xF0) == 0xC0 || (liStatus & 0xF0) == 0xD0 ? 1 : 2;
            }
        }

        return lONotes;
    }

    /// <summary>A variable-length number: seven bits a byte, high bit set on all but the last.</summary>
    private static int fNumber(byte[] pyData, ref int piAt)
    {
        int liValue = 0;

        while (piAt < pyData.Length)
        {
            int liByte = pyData[piAt++];
            liValue = (liValue << 7) | (liByte & 0x7F);

            if (liByte < 0x80)
            {
                break;
            }
        }

        return liValue;
    }

    /// <summary>An effect's tone: its note for its duration, at its velocity plus the offset.</summary>
    private static AudioClip fEffectClip(UWSoundsDat.Effect pOEffect, int piVelocityOffset)
    {
        float[] lfData = new float[Mathf.Max(1, (int)(pOEffect.Duration * ToneRate / TicksPerSecond))];
        fAddTone(lfData, 0, pOEffect.Note, lfData.Length, Mathf.Clamp(pOEffect.Velocity + piVelocityOffset, 0, 127) / 127f);

        return fClip(lfData, ToneRate);
    }

    /// <summary>Adds a sine at the note's pitch into the samples.</summary>
    private static void fAddTone(float[] pfData, int piStart, int piNote, int piLength, float pfAmplitude)
    {
        float lfStep = 2f * Mathf.PI * 440f * Mathf.Pow(2f, (piNote - 69) / 12f) / ToneRate;

        for (int liSample = 0; liSample < piLength && piStart + liSample < pfData.Length; liSample++)
        {
            pfData[piStart + liSample] += pfAmplitude * Mathf.Sin(lfStep * liSample);
        }
    }

    private static AudioClip fClip(float[] pfData, int piRate)
    {
        AudioClip lOClip = AudioClip.Create("UWAudioMixer", Mathf.Max(1, pfData.Length), 1, piRate, false);
        lOClip.SetData(pfData, 0);

        return lOClip;
    }

    private static void fPlay(AudioSource pOSource, AudioClip pOClip, float pfVolume, bool pbLoop)
    {
        pOSource.clip = pOClip;
        pOSource.volume = pfVolume;
        pOSource.loop = pbLoop;
        pOSource.Play();
    }

    /// <summary>Stops and removes a looping source.</summary>
    private static void fStop(Dictionary<int, AudioSource> pOSources, int piKey)
    {
        if (pOSources.TryGetValue(piKey, out AudioSource lOSource))
        {
            lOSource.Stop();
            Object.Destroy(lOSource);
            pOSources.Remove(piKey);
        }
    }
}
