using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.Audio;
using UWDataImport.UWData;

/// <summary>
/// Game-facing facade over <see cref="UWAudioMixer"/>, the UW1 and UW2 music directors
/// and the digital effect triggers. Owns only the output glue and positional queries;
/// theme-selection policy lives in the directors.
/// </summary>
public static class UWAudioService
{
    /// <summary>
    /// Null until Init runs. Every public path checks it first, so calls made before Init do
    /// nothing.
    /// </summary>
    private static DataImport mOData;
    private static bool msbCombatMode;
    private const float UnitsPerTile = 8f;
    private const int UwVocPriority = 32000;
    private const int FullVolume = 127;
    /// <summary>
    /// The follow fields below hold meaning only while msiFollowToken is 0 or more.
    /// </summary>
    private static int msiFollowEffect;
    private static int msiFollowDelta;
    private static Vector3 msOFollowPoint;
    private static Transform msOFollowTransform;

    private static readonly UWMusicOutput msOOutput = new UWMusicOutput();
    private static readonly Dictionary<UWGame, IUWMusicDirector> msODirectors = new Dictionary<UWGame, IUWMusicDirector>();
    private static readonly MusicHost msOHost = new MusicHost();
    /// <summary>
    /// -1 means no placed digital sound is being followed.
    /// </summary>
    private static int msiFollowToken = -1;
    /// <summary>
    /// -1 means no held water voice. Any other value is the id StartHeldEffect returned.
    /// </summary>
    private static int miWaterVoice = -1;

    /// <summary>
    /// Binds the loaded game data to the mixer, the music output and the director, and resets the music.
    /// </summary>
    /// <param name="pOData">The loaded game data.</param>
    public static void Init(DataImport pOData)
    {
        UWAudioMixer.Ensure(pOData);
        msOOutput.Data = pOData;
        // This must be set before Music.Reset. The Music getter reads mOData to pick the director,
        // and without it would fall back to the session's game.
        mOData = pOData;
        Music.Reset();
    }

    /// <summary>
    /// Plays a sound effect. Effects from 100 up try their own VOC sample first; the rest play
    /// their digital sample where SOUNDS.DAT marks them so, and otherwise through the mixer.
    /// </summary>
    /// <param name="piEffect">The effect index.</param>
    /// <param name="piVelocityOffset">The velocity offset.</param>
    public static void PlayEffect(int piEffect, int piVelocityOffset = 0)
    {
        // The remap comes before every range check, so the checks apply to the index that actually
        // plays.
        piEffect = fRemapEffect(piEffect);

        UWAudioMixer lOMixer = UWAudioMixer.Instance;

        if (lOMixer == null || mOData == null || UWSoundFolders.Of(mOData) == null)
        {
            return;
        }

        // From 100 up the VOC is tried before the range check, so such an index can play even past
        // Effects.Count. If it has no VOC, the range check below rejects it.
        if (piEffect >= 100 && fPlayUwVoc(lOMixer, piEffect))
        {
            return;
        }

        if (piEffect < 0 || piEffect >= UWSoundFolders.Of(mOData).Effects.Count)
        {
            return;
        }

        // Effects without a digital sample, or whose sample is missing, play through the mixer's
        // own effect path.
        if (!fPlayDigital(lOMixer, piEffect, piVelocityOffset))
        {
            lOMixer.PlayEffect(UWSoundFolders.Of(mOData).Effects[piEffect], piVelocityOffset);
        }
    }

    /// <summary>
    /// Remaps an effect index through the loaded game's sound profile.
    /// </summary>
    /// <param name="piEffect">The pre remap effect index.</param>
    /// <returns>The played effect index.</returns>
    private static int fRemapEffect(int piEffect)
    {
        if (mOData == null || mOData.GameData == null)
        {
            return piEffect;
        }

        return mOData.GameData.Profile.Sound.PlayedEffect(piEffect);
    }

    /// <summary>
    /// Plays an effect from its own VOC sample, at full volume and the VOC priority.
    /// </summary>
    /// <param name="pOMixer">The mixer that plays the clip.</param>
    /// <param name="piEffect">The effect index.</param>
    /// <returns>True when a sample was played.</returns>
    private static bool fPlayUwVoc(UWAudioMixer pOMixer, int piEffect)
    {
        UWVoc lOVoc = UWSoundFolders.Of(mOData).GetEffectVoc(piEffect);

        if (lOVoc == null || !lOVoc.IsLoaded)
        {
            return false;
        }

        // Fixed gain of 1 and a constant priority. No velocity is applied here.
        pOMixer.PlayDigitalEffect(lOVoc.Samples, lOVoc.SampleRate, 1f, UwVocPriority);

        return true;
    }

    /// <summary>
    /// Plays the 8-bit PCM sample for a digital sound effect, at the velocity SOUNDS.DAT
    /// records for it.
    /// </summary>
    /// <param name="pOMixer">The mixer that plays the sample.</param>
    /// <param name="piEffect">The effect index.</param>
    /// <param name="piVelocityOffset">The velocity offset.</param>
    /// <returns>True when a sample was played.</returns>
    private static bool fPlayDigital(UWAudioMixer pOMixer, int piEffect, int piVelocityOffset)
    {
        UWSoundsDat lOSoundsDat = UWSoundFolders.Of(mOData).SoundsDat;

        // A Digital value of 0 marks the effect as not digital, so it goes to the mixer path.
        if (lOSoundsDat == null || piEffect >= lOSoundsDat.Effects.Count || lOSoundsDat.Effects[piEffect].Digital == 0)
        {
            return false;
        }

        UWVoc lOVoc = UWSoundFolders.Of(mOData).GetEffectVoc(piEffect);

        if (lOVoc == null || !lOVoc.IsLoaded)
        {
            return false;
        }

        // Velocity is held to 0..127. For example, Volume 100 with offset +40 gives 127, which is
        // gain 1.0 and priority base + 127. A louder play ranks higher by the same amount.
        int liVelocity = Mathf.Clamp(lOSoundsDat.Effects[piEffect].Volume + piVelocityOffset, 0, FullVolume);

        return pOMixer.PlayDigitalEffect(lOVoc.Samples, lOVoc.SampleRate, liVelocity / (float)FullVolume, lOSoundsDat.Effects[piEffect].Priority + liVelocity);
    }

    /// <summary>
    /// Plays an effect at a world position, with distance attenuation applied to its velocity.
    /// Beyond hearing range the effect does not play.
    /// </summary>
    /// <param name="piEffect">The effect index.</param>
    /// <param name="pOWorldPosition">The world position.</param>
    /// <param name="piVolumeDelta">The volume delta.</param>
    /// <param name="pOFollow">A transform whose position the sound follows, or null.</param>
    public static void PlayEffectAt(int piEffect, Vector3 pOWorldPosition, int piVolumeDelta = 0, Transform pOFollow = null)
    {
        // PlayEffect remaps on its own, so it is handed the index as requested.
        int liRequested = piEffect;
        piEffect = fRemapEffect(piEffect);

        if (mOData == null || UWSoundFolders.Of(mOData) == null || piEffect < 0 || piEffect >= UWSoundFolders.Of(mOData).Effects.Count)
        {
            return;
        }

        // With no camera there is no attenuation, and the delta is passed through as a plain
        // offset.
        if (!fListenerPosition(out Vector3 lOListener))
        {
            PlayEffect(liRequested, piVolumeDelta);

            return;
        }

        // (d / 64) * 8 is d / 8, so 8 world units make one tile. For example, 24 units on x and 32
        // on z give 3 and 4 tiles, so the distance is floor(5.0) = 5.
        float lfTileX = (pOWorldPosition.x - lOListener.x) / 64f * UnitsPerTile;
        float lfTileY = (pOWorldPosition.z - lOListener.z) / 64f * UnitsPerTile;
        int liDistance = Mathf.FloorToInt(Mathf.Sqrt((lfTileX * lfTileX) + (lfTileY * lfTileY)));
        int liVelocity = UWSoundFolders.Of(mOData).Effects[piEffect].Velocity;
        int liVolume = UWSoundAttenuation.GetVolume(liDistance, liVelocity, piVolumeDelta);

        // A negative volume means out of hearing range, so nothing is played or followed.
        if (liVolume < 0)
        {
            return;
        }

        UWAudioMixer lOMixer = UWAudioMixer.Instance;
        // The token is read before playing. Only a change after PlayEffect shows a new digital
        // sound started. Otherwise a mixer-path effect would attach the follow to an older sample.
        int liToken = lOMixer != null ? lOMixer.DigitalToken : 0;

        // This passes the attenuation as an offset from the base velocity. For example, velocity
        // 100 attenuated to 70 gives -30, which fPlayDigital adds to the SOUNDS.DAT volume.
        PlayEffect(liRequested, liVolume - liVelocity);

        //- UW2 plays digital samples, so the placed sound is remembered and its
        //- attenuation settled again as the listener moves.
        if (IsUw2 && lOMixer != null && lOMixer.DigitalToken != liToken)
        {
            msiFollowToken = lOMixer.DigitalToken;
            msiFollowEffect = piEffect;
            msiFollowDelta = piVolumeDelta;
            msOFollowPoint = pOWorldPosition;
            msOFollowTransform = pOFollow;
        }
    }

    /// <summary>
    /// Settles the volume of the digital sound last placed by <see cref="PlayEffectAt"/>
    /// as the listener or its followed transform moves. The follow is dropped once that sound
    /// is no longer the mixer's current digital sound.
    /// </summary>
    public static void FollowDigitalSource()
    {
        UWAudioMixer lOMixer = UWAudioMixer.Instance;

        if (lOMixer == null || msiFollowToken < 0 || mOData == null || UWSoundFolders.Of(mOData) == null || !IsUw2)
        {
            return;
        }

        // Another digital sound has replaced the followed one, so the follow ends without touching
        // the mixer.
        if (msiFollowToken != lOMixer.DigitalToken)
        {
            msiFollowToken = -1;
            msOFollowTransform = null;

            return;
        }

        if (msOFollowTransform != null)
        {
            //- The followed transform may move while the sample still sounds.
            msOFollowPoint = msOFollowTransform.position;
        }

        UWSoundsDat lOSoundsDat = UWSoundFolders.Of(mOData).SoundsDat;

        // These are range checks against both tables, since the remapped index was checked only
        // against Effects when it was placed.
        if (lOSoundsDat == null || msiFollowEffect >= lOSoundsDat.Effects.Count || msiFollowEffect >= UWSoundFolders.Of(mOData).Effects.Count)
        {
            return;
        }

        if (!fListenerPosition(out Vector3 lOListener))
        {
            return;
        }

        float lfTileX = (msOFollowPoint.x - lOListener.x) / 64f * UnitsPerTile;
        float lfTileY = (msOFollowPoint.z - lOListener.z) / 64f * UnitsPerTile;
        int liDistance = Mathf.FloorToInt(Mathf.Sqrt((lfTileX * lfTileX) + (lfTileY * lfTileY)));
        int liVelocity = UWSoundFolders.Of(mOData).Effects[msiFollowEffect].Velocity;
        int liDelta = UWSoundAttenuation.GetVolume(liDistance, liVelocity, msiFollowDelta);
        // Out of range gives volume 0 rather than a stop. The token is kept, so the sound comes
        // back if the listener returns. The in-range formula matches the one used when the sound
        // was placed.
        int liVolume = liDelta < 0 ? 0 : Mathf.Clamp(lOSoundsDat.Effects[msiFollowEffect].Volume + (liDelta - liVelocity), 0, FullVolume);

        // A false return means the mixer no longer knows the token, so the follow ends.
        if (!lOMixer.SetDigitalVolume(msiFollowToken, liVolume / (float)FullVolume))
        {
            msiFollowToken = -1;
        }
    }

    /// <summary>
    /// The listener position: the main camera's.
    /// </summary>
    /// <param name="pOPosition">The returned position.</param>
    /// <returns>True when there is a camera to listen at.</returns>
    private static bool fListenerPosition(out Vector3 pOPosition)
    {
        Camera lOCamera = Camera.main;

        // On false the position is zero, and every caller ignores it.
        pOPosition = lOCamera != null ? lOCamera.transform.position : Vector3.zero;

        return lOCamera != null;
    }

    /// <summary>
    /// Holds the water loop effect while the camera is in water. Leaving the water, or being
    /// outside the world, ends it.
    /// </summary>
    /// <param name="pbInWater">Whether the camera is currently in water.</param>
    public static void UpdateWaterLoop(bool pbInWater)
    {
        UWAudioMixer lOMixer = UWAudioMixer.Instance;

        if (lOMixer == null)
        {
            return;
        }

        // Being outside the world stops the loop even when the caller reports water.
        if (!pbInWater || UWGameClock.IsOutsideTheWorld)
        {
            StopWaterLoop();

            return;
        }

        //- Without sound slots there is nothing to hold.
        if (mOData == null || UWSoundFolders.Of(mOData) == null || 0 >= UWSoundFolders.Of(mOData).Effects.Count)
        {
            return;
        }

        //- A voice already held keeps playing.
        if (miWaterVoice >= 0 && lOMixer.IsHeldEffectPlaying(miWaterVoice))
        {
            return;
        }

        // Effect slot 0 is the one held as the water loop. If the mixer returns a negative id, the
        // next call tries again.
        miWaterVoice = lOMixer.StartHeldEffect(UWSoundFolders.Of(mOData).Effects[0], 0);
    }

    /// <summary>
    /// Ends the water loop.
    /// </summary>
    public static void StopWaterLoop()
    {
        UWAudioMixer lOMixer = UWAudioMixer.Instance;

        if (miWaterVoice >= 0 && lOMixer != null)
        {
            lOMixer.StopHeldEffect(miWaterVoice);
        }

        // The id is cleared even when the mixer is gone, so a later mixer never gets a stale voice
        // id.
        miWaterVoice = -1;
    }

    /// <summary>
    /// Gets the current selected original music theme.
    /// </summary>
    /// <returns>The current selected original music theme.</returns>
    public static int CurrentTheme => Music.CurrentTheme;

    /// <summary>
    /// Gets the theme queued to start after the current piece finishes.
    /// </summary>
    /// <returns>The queued theme.</returns>
    public static int NewTheme => Music.NewTheme;

    /// <summary>
    /// Gets a value indicating whether music is playing.
    /// </summary>
    /// <returns>True when level music is playing in the runtime.</returns>
    public static bool IsMusicPlaying => msOOutput.IsPlaying;

    /// <summary>
    /// Refreshes the background music with the player's weapon-drawn state.
    /// </summary>
    /// <param name="pbWeaponDrawn">Whether the player currently has a weapon drawn.</param>
    public static void RefreshMusic(bool pbWeaponDrawn)
    {
        msbCombatMode = pbWeaponDrawn;
        Music.Tick();
    }

    /// <summary>
    /// Plays the current theme again from its start.
    /// </summary>
    public static void ReplayMusic()
    {
        int liTheme = CurrentTheme;

        // A theme of 0 or below is never replayed.
        if (msOOutput.IsReady && liTheme > 0)
        {
            msOOutput.Play(liTheme);
        }
    }

    /// <summary>Stops the level's music.</summary>
    public static void StopMusic() => msOOutput.Stop();

    /// <summary>
    /// Starts an instrument patch for manual note playback.
    /// </summary>
    /// <param name="piProgram">The General MIDI program number.</param>
    public static void BeginInstrument(int piProgram)
    {
        if (UWAudioMixer.Instance != null)
        {
            UWAudioMixer.Instance.BeginInstrument(piProgram);
        }
    }

    /// <summary>
    /// Plays a note on the current instrument patch.
    /// </summary>
    /// <param name="piNote">The MIDI note number.</param>
    public static void PlayInstrumentNote(int piNote)
    {
        if (UWAudioMixer.Instance != null)
        {
            UWAudioMixer.Instance.PlayInstrumentNote(piNote);
        }
    }

    /// <summary>
    /// Stops a note started with <see cref="PlayInstrumentNote"/>.
    /// </summary>
    /// <param name="piNote">The MIDI note number.</param>
    public static void StopInstrumentNote(int piNote)
    {
        if (UWAudioMixer.Instance != null)
        {
            UWAudioMixer.Instance.StopInstrumentNote(piNote);
        }
    }

    /// <summary>
    /// Ends the instrument session.
    /// </summary>
    public static void EndInstrument()
    {
        if (UWAudioMixer.Instance != null)
        {
            UWAudioMixer.Instance.EndInstrument();
        }
    }

    /// <summary>
    /// Hands the music director the game's current state.
    /// </summary>
    private sealed class MusicHost : IUWMusicHost
    {
        public UWMusicFrame Frame
        {
            get
            {
                UWLevelLoader lOLoader = UWScene.LevelLoader;
                UWGameUI lOGameUi = UWScene.GameUi;
                bool lbGameScreen = UWWorldViewUw2.Current != null;

                // WeaponDrawn ORs the flag from the last RefreshMusic with UW2's Fight command.
                // Level is 1 unless the second game world is loaded, where it is the loader index
                // plus 1.
                return new UWMusicFrame
                {
                    Now = Time.time,
                    MusicEnabled = UWSoundOptions.MusicEnabled,
                    HasLoader = lOLoader != null,
                    HasWorld = lOLoader != null && lOLoader.HasWorld,
                    WeaponDrawn = msbCombatMode || (lbGameScreen && UWGameScreenUw2.Command == UWGameScreenUw2.CommandEnum.Fight),
                    MenuOpen = UWMainMenu.IsOpen,
                    ConversationOpen = UWConversationController.IsAnyOpen || UWConversationScreenUw2.IsOpen,
                    MapOpen = (lOGameUi != null && lOGameUi.Map != null && lOGameUi.Map.IsMapVisible) || UWMapScreenUw2.IsOpen,
                    OutsideWorld = UWGameClock.IsOutsideTheWorld,
                    CutscenePlaying = UWScene.IntroPlayer != null && UWScene.IntroPlayer.IsPlaying,
                    GameScreenUp = lbGameScreen,
                    Level = lOLoader != null && UWGameRun.IsSecondGameWorld ? lOLoader.CurrentLevelIndex + 1 : 1
                };
            }
        }
    }

    /// <summary>
    /// Plays themes through the mixer.
    /// </summary>
    private sealed class UWMusicOutput : IUWMusicOutput
    {
        public DataImport Data;

        /// <summary>
        /// True once the runtime is up and music data is bound — what the policy checks so a
        /// song is never chosen against a runtime that is not yet playing.
        /// </summary>
        public bool IsReady => UWAudioMixer.Instance != null && UWAudioMixer.Instance.IsReady && Data != null;
        public bool IsPlaying => UWAudioMixer.Instance != null && UWAudioMixer.Instance.IsMusicPlaying;

        public void Play(int piTheme)
        {
            UWAudioMixer lOMixer = UWAudioMixer.Instance;

            if (lOMixer == null)
            {
                return;
            }

            //- A UW2 music log line — the theme number and its song title, so a fault that is
            //- really a wrong theme is visible without reasoning it out from the song library.
            if (Data != null && UWSoundFolders.Of(Data) != null && UWSoundFolders.Of(Data).Game == UWGame.UW2)
            {
                Debug.Log("[Music] Theme " + piTheme + " (" + UWSoundsDat.MusicName(UWGame.UW2, piTheme, false) + ").");
            }

            // Themes are not file numbers. The selector maps the theme to the piece file.
            lOMixer.PlayPiece(UWSoundFolders.Of(Data), UWMusicSelector.GetFileNumber(piTheme));
        }

        public void Stop()
        {
            if (UWAudioMixer.Instance != null)
            {
                UWAudioMixer.Instance.StopMusic();
            }
        }
    }

    /// <summary>
    /// Whether UW2's sound folder is the one loaded.
    /// </summary>
    public static bool IsUw2
    {
        get
        {
            return mOData != null
                && UWSoundFolders.Of(mOData) != null
                && UWSoundFolders.Of(mOData).Game == UWGame.UW2;
        }
    }

    /// <summary>
    /// The music director for whichever game is loaded, created per game by its profile
    /// and kept for later calls.
    /// </summary>
    public static IUWMusicDirector Music
    {
        get
        {
            // With no game data bound, the session's game chooses the director.
            IUWGameProfile lOProfile = mOData != null && mOData.GameData != null ? mOData.GameData.Profile : UWGameSession.Current.Game;

            // One director per game, created on first use and kept for the life of the process.
            // Init only resets it.
            if (!msODirectors.TryGetValue(lOProfile.Game, out IUWMusicDirector lODirector))
            {
                lODirector = lOProfile.CreateMusicDirector(msOOutput, msOHost);
                msODirectors[lOProfile.Game] = lODirector;
            }

            return lODirector;
        }
    }

    /// <summary>
    /// The UW1 director, or null in another game. <see cref="Music"/> is the one that routes.
    /// </summary>
    public static UWMusicDirectorUw1 MusicUw1 => Music as UWMusicDirectorUw1;

    /// <summary>
    /// The UW2 director, or null in another game.
    /// </summary>
    public static UWMusicDirectorUw2 MusicUw2 => Music as UWMusicDirectorUw2;
}
