/*
 * Tests the audio service against a small generated game folder, restarted by each test with
 * GameFolder.Start, with Host.Step moving time and frames forward between calls. Results are read
 * from the mixer's DigitalToken, which rises by one for each digital sample that starts, and from
 * the mixer's AudioSource components, in the order GameFolder.Sources names them. The tests share
 * static state (the mixer instance, the scene, the clock and the sound options), so parallel runs
 * are turned off and any flag a test sets is put back before it ends.
 */
using System.Linq;
using UnityEngine;
using UWDataImport;
using UWDataImport.Audio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AudioTests
{
    [Fact]
    public void EffectsPlayTheirVocTheirDigitalSampleAtItsVolumeOrTheMixerTone()
    {
        GameFolder.Start(false);
        Host.Step(10f);
        int liToken = UWAudioMixer.Instance.DigitalToken;

        // Effect 100 plays 100.VOC as a digital sample: one second of 8000 Hz samples, at full
        // volume.
        UWAudioService.PlayEffect(100);
        Assert.Equal(liToken + 1, UWAudioMixer.Instance.DigitalToken);
        Assert.Equal(1f, GameFolder.Sources[0].volume);
        Assert.Equal(1f, GameFolder.Sources[0].clip.length, 3);

        // The VOC's priority outranks the digital effect while it sounds.
        UWAudioService.PlayEffect(1);
        // The token is unchanged because the one-second VOC is still sounding.
        Assert.Equal(liToken + 1, UWAudioMixer.Instance.DigitalToken);
        // Stepping 1.5 seconds lets the VOC end, so the next effect may start.
        Host.Step(1.5f);
        UWAudioService.PlayEffect(1, 10);
        Assert.Equal(liToken + 2, UWAudioMixer.Instance.DigitalToken);
        // The expected 74/127 is 10 above effect 1's volume byte of 64.
        Assert.Equal(74 / 127f, GameFolder.Sources[0].volume, 4);

        UWAudioService.PlayEffect(2);
        // Effect 2 takes the mixer path, so no digital sample starts and the token stays the same;
        // the sound plays on the effect source instead.
        Assert.Equal(liToken + 2, UWAudioMixer.Instance.DigitalToken);
        Assert.True(GameFolder.Sources[1].isPlaying);
        Assert.Equal(0.5f, GameFolder.Sources[1].clip.length, 3);
    }

    [Fact]
    public void PlacedSoundIsAttenuatedAndFollowedAsTheListenerMoves()
    {
        UWGameStart lOStart = GameFolder.Start(true);
        Host.Step(10f);
        int liToken = UWAudioMixer.Instance.DigitalToken;

        // 200 units is 25 tiles, beyond hearing.
        UWAudioService.PlayEffectAt(1, new Vector3(0f, 0f, 200f));
        // An unchanged token shows the out-of-range effect never started.
        Assert.Equal(liToken, UWAudioMixer.Instance.DigitalToken);

        // 32 units is 4 tiles: velocity 100 falls to 75, so volume 64 - 25.
        UWAudioService.PlayEffectAt(1, new Vector3(0f, 0f, 32f));
        Assert.Equal(39 / 127f, GameFolder.Sources[0].volume, 4);

        UWScene.GameUi.mCharacter.transform.position = new Vector3(0f, 0f, 32f);
        Host.Step();
        // With the listener standing on the sound, no distance falls off, so the full 64/127
        // returns; the Host.Step is needed for the new position to be picked up.
        Assert.Equal(64 / 127f, GameFolder.Sources[0].volume, 4);
    }

    [Fact]
    public void WaterLoopHoldsOneVoiceAndStops()
    {
        GameFolder.Start(false);
        UWAudioService.UpdateWaterLoop(true);
        // A second request while the loop runs adds no voice.
        UWAudioService.UpdateWaterLoop(true);
        Host.Step(5f);
        Assert.Single(GameFolder.Sources, lO => lO.loop && lO.isPlaying);

        // Outside the world the same update stops the loop; the flag is cleared at once because it
        // is shared static state.
        UWGameClock.IsOutsideTheWorld = true;
        UWAudioService.UpdateWaterLoop(true);
        UWGameClock.IsOutsideTheWorld = false;
        Assert.DoesNotContain(GameFolder.Sources, lO => lO.loop);

        UWAudioService.UpdateWaterLoop(true);
        UWAudioService.StopWaterLoop();
        Assert.DoesNotContain(GameFolder.Sources, lO => lO.loop);
    }

    [Fact]
    public void Uw1MusicPicksQueuesReplaysAndStopsThemes()
    {
        GameFolder.Start(false);
        UWAudioService.RefreshMusic(false);
        int liDungeon = UWAudioService.CurrentTheme;
        // The dungeon theme is one of four, starting at FirstDungeonTheme.
        Assert.InRange(liDungeon, UWMusicDirector.FirstDungeonTheme, UWMusicDirector.FirstDungeonTheme + 3);
        Assert.True(UWAudioService.IsMusicPlaying);

        // Combat starts at once; the dungeon theme then waits for the piece to end.
        UWAudioService.RefreshMusic(true);
        Assert.Equal(UWMusicDirector.CombatTheme, UWAudioService.CurrentTheme);
        UWAudioService.RefreshMusic(false);
        Assert.Equal(liDungeon, UWAudioService.NewTheme);
        // Each generated piece is one second (a single 120-tick note), so 1.1 seconds lets it end.
        Host.Step(1.1f);
        UWAudioService.RefreshMusic(false);
        Assert.Equal(liDungeon, UWAudioService.CurrentTheme);

        // Each dungeon piece that ends moves on to the next dungeon theme.
        Host.Step(1.1f);
        UWAudioService.RefreshMusic(false);
        Assert.NotEqual(liDungeon, UWAudioService.CurrentTheme);

        UWAudioService.StopMusic();
        Assert.False(UWAudioService.IsMusicPlaying);
        UWAudioService.ReplayMusic();
        Assert.True(UWAudioService.IsMusicPlaying);

        // Turning music off makes the refresh clear the theme to 0 and stop playback; the option
        // is restored before the assertions so a failure does not leave it off.
        UWSoundOptions.MusicEnabled = false;
        UWAudioService.RefreshMusic(false);
        UWSoundOptions.MusicEnabled = true;
        Assert.Equal(0, UWAudioService.CurrentTheme);
        Assert.False(UWAudioService.IsMusicPlaying);
    }

    [Fact]
    public void Uw2MusicPlaysTheThemeOfTheWorld()
    {
        GameFolder.Start(true);
        UWScene.LevelLoader.CurrentLevelIndex = 9;
        UWAudioService.RefreshMusic(false);
        Assert.Equal(UWMusicDirector.FirstDungeonTheme + 1, UWAudioService.CurrentTheme);

        // The map holds the current theme.
        UWScene.GameUi.Map.IsMapVisible = true;
        // Level 0 would choose another theme, but the open map keeps the current one.
        UWScene.LevelLoader.CurrentLevelIndex = 0;
        Host.Step(1.1f);
        UWAudioService.RefreshMusic(false);
        UWScene.GameUi.Map.IsMapVisible = false;
        Assert.Equal(UWMusicDirector.FirstDungeonTheme + 1, UWAudioService.CurrentTheme);
    }

    [Fact]
    public void InstrumentPlaysAndStopsNotesInItsSession()
    {
        GameFolder.Start(false);
        // Outside an instrument session a note starts no looping voice.
        UWAudioService.PlayInstrumentNote(60);
        Assert.DoesNotContain(GameFolder.Sources, lO => lO.loop);

        UWAudioService.BeginInstrument(0);
        UWAudioService.PlayInstrumentNote(60);
        UWAudioService.PlayInstrumentNote(64);
        // Each held note takes its own looping voice.
        Assert.Equal(2, GameFolder.Sources.Count(lO => lO.loop && lO.isPlaying));
        UWAudioService.StopInstrumentNote(60);
        Assert.Single(GameFolder.Sources, lO => lO.loop);
        UWAudioService.EndInstrument();
        Assert.DoesNotContain(GameFolder.Sources, lO => lO.loop);
    }
}
