/*
 * Drives the game from the command line against one game folder and prints one numbered line per
 * job, so each subsystem can be checked without the engine. It starts the game and steps frames
 * through Host. It then calls the audio service for effects, loops, music and instrument notes,
 * reading the shared mixer's state after each call. The automap, back chain, terrain rules and
 * player variant follow, each checked once.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>The host: starts the game on a folder, steps frames and calls each job once as the game's scripts would.</summary>
public static class Program
{
    public static int Main(string[] psArgs)
    {
        // Exactly one argument, the game folder, is accepted; any other count prints usage and
        // exits with 1.
        if (psArgs.Length != 1)
        {
            Console.WriteLine("usage: dotnet run --project example -- GAME_FOLDER");
            return 1;
        }

        UWGameStart lOStart = new GameObject("Start").AddComponent<UWGameStart>();
        lOStart.DataFolder = psArgs[0];
        // Start is called by hand, and a frame is stepped before the scene's data is read.
        lOStart.Start();
        Host.Step();
        DataImport lOData = UWScene.GameUi.mOUWData;
        UWAudioMixer lOMixer = UWAudioMixer.Instance;
        // Held effects and instrument notes each get their own looping source on the mixer's
        // object, while music and single effects do not loop, so this counts only held voices.
        Func<int> lOLoops = () => lOMixer.gameObject.GetComponents<AudioSource>().Count(lO => lO.loop && lO.isPlaying);
        // Levels stops at 80 for UW2 or 9 for UW1, or sooner if LEV.ARK lists fewer; sound ready
        // is false when the folder has no SOUND directory.
        Console.WriteLine("Game " + lOData.Game + ", " + lOData.Levels.Count + " levels, sound ready: " + lOMixer.IsReady);

        UWAudioService.PlayEffect(100);
        UWAudioService.PlayEffect(1);
        Console.WriteLine("1 Sound effects 100 and 1: digital token " + lOMixer.DigitalToken);
        Host.Step(2f);
        UWAudioService.PlayEffectAt(1, new Vector3(0f, 0f, 32f));
        UWScene.GameUi.mCharacter.transform.position = new Vector3(0f, 0f, 32f);
        Host.Step();
        // The first source Awake adds is the digital one, so this prints the digital sound's
        // volume.
        Console.WriteLine("2 Effect 1 placed 4 tiles away, then the listener moved to it: digital token " + lOMixer.DigitalToken + ", volume " + lOMixer.gameObject.GetComponent<AudioSource>().volume);
        UWAudioService.UpdateWaterLoop(true);
        Console.Write("3 Water loop: " + lOLoops() + " held voice, ");
        UWAudioService.StopWaterLoop();
        Console.WriteLine(lOLoops() + " after the stop");

        UWAudioService.RefreshMusic(false);
        string lsMusic = "4 Music: theme " + UWAudioService.CurrentTheme + ", playing " + UWAudioService.IsMusicPlaying;
        // The director starts combat at once while its output is ready.
        UWAudioService.RefreshMusic(true);
        lsMusic += "; weapon drawn: theme " + UWAudioService.CurrentTheme;
        // Any other theme waits in NewTheme until the playing piece ends.
        UWAudioService.RefreshMusic(false);
        lsMusic += ", queued " + UWAudioService.NewTheme;
        UWAudioService.StopMusic();
        lsMusic += "; stopped: playing " + UWAudioService.IsMusicPlaying;
        UWAudioService.ReplayMusic();
        Console.WriteLine(lsMusic + "; replayed: playing " + UWAudioService.IsMusicPlaying);

        UWAudioService.BeginInstrument(0);
        UWAudioService.PlayInstrumentNote(60);
        UWAudioService.PlayInstrumentNote(64);
        Console.Write("5 Instrument: " + lOLoops() + " notes sounding");
        // Stopping a note destroys its source, so the count drops by one.
        UWAudioService.StopInstrumentNote(60);
        Console.Write(", " + lOLoops() + " after one stops");
        UWAudioService.EndInstrument();
        Console.WriteLine(", " + lOLoops() + " after the end");

        IUWMinimapPictures lOPictures = UWMapScreenUw2.Pictures;

        // The pictures can also be null on UW2, so both checks are needed.
        if (lOData.Game == UWGame.UW2 && lOPictures != null)
        {
            Texture2D lOTiles = lOPictures.BuildTiles(true);
            Texture2D lOParchment = lOPictures.GetParchment();
            lOPictures.TryGetPlayerPixel(out Vector2 lOPixel);
            Console.WriteLine("6 Automap: tiles " + lOTiles.width + "x" + lOTiles.height + ", parchment " + (lOParchment != null ? lOParchment.width + "x" + lOParchment.height : "none")
                + ", notes " + string.Join(" ", lOPictures.GetNotes().Select(lO => "(" + lO.TopLeft.x + "," + lO.TopLeft.y + ")")) + ", player pixel (" + lOPixel.x + "," + lOPixel.y + ")");
        }
        else
        {
            Console.WriteLine("6 Automap: the pictures serve UW2's map screen, so UW1 has none");
        }

        Host.Step();
        Keyboard.current.escapeKey.Press();
        // No back state is open, so the chain falls to World: World takes the request and Map does
        // not.
        Console.WriteLine("7 Back: Escape with nothing open, World takes it: " + UWBack.Takes(UWBackOwner.World) + ", Map takes it: " + UWBack.Takes(UWBackOwner.Map, UWBackKey.Escape));

        UWPlayerTerrainRules lORules = new UWPlayerTerrainRules();
        lORules.UpdateSwimming(true);
        int liDamage = lORules.SwimCheck(0, 10);
        Console.WriteLine("8 Swimming: one check, counter " + lORules.SwimCounter + ", damage " + liDamage);
        Console.WriteLine("9 Lava: " + lORules.TickLava(64, true, false, UWPlayerTerrainRules.SecondsToTicks(0.25f), 0.2) + " hits in 64 ticks, threshold " + UWPlayerTerrainRules.RollThreshold(0.2)
            + ", with boots " + lORules.TickLava(64, true, true, 64, 1.0));

        // The cast gives both branches a common type for the conditional operator.
        IUWPlayerVariant lOVariant = lOData.Game == UWGame.UW2 ? (IUWPlayerVariant)new UWPlayerVariantUw2() : new UWPlayerVariantUw1();
        Console.WriteLine("10 Player variant: gate " + lOVariant.ExperienceGate(UWRules.Current.Experience, 100, 50) + ", gain " + lOVariant.ExperienceGain(10, 3, 9)
            + ", may sleep on level 9 " + lOVariant.MaySleepAt(UWRules.Current, 9) + ", trap target " + lOVariant.TrapDetectTarget() + ", held awake " + lOVariant.IsHeldAwake);

        // Exit code 0 marks a full run.
        return 0;
    }
}
