namespace UWDataImport.Audio
{
  /// <summary>Chooses the theme the game's state wants and hands it to the output.</summary>
  public interface IUWMusicDirector
  {
    int CurrentTheme { get; }
    int NewTheme { get; }
    void Reset();
    void Tick();
  }

  /// <summary>The game's side: its state each tick.</summary>
  public interface IUWMusicHost
  {
    UWMusicFrame Frame { get; }
  }

  /// <summary>What plays the themes.</summary>
  public interface IUWMusicOutput
  {
    bool IsReady { get; }
    bool IsPlaying { get; }
    void Play(int piTheme);
    void Stop();
  }

  /// <summary>The game's state the directors read.</summary>
  public sealed class UWMusicFrame
  {
    public float Now;
    public bool MusicEnabled;
    public bool HasLoader;
    public bool HasWorld;
    public bool WeaponDrawn;
    public bool MenuOpen;
    public bool ConversationOpen;
    public bool MapOpen;
    public bool OutsideWorld;
    public bool CutscenePlaying;
    public bool GameScreenUp;
    public int Level;
  }

  /// <summary>The piece file of a theme; no table is known, so each theme plays the file of its number.</summary>
  public static class UWMusicSelector
  {
    public static int GetFileNumber(int piTheme) => piTheme;
  }

  /// <summary>The theme policy both games share; no theme table is known, so 1 is the menu, 2 combat, 3 on the dungeon.</summary>
  public abstract class UWMusicDirector : IUWMusicDirector
  {
    public const int MenuTheme = 1;
    public const int CombatTheme = 2;
    public const int FirstDungeonTheme = 3;
    private readonly IUWMusicOutput mOOutput;
    private readonly IUWMusicHost mOHost;

    protected UWMusicDirector(IUWMusicOutput pOOutput, IUWMusicHost pOHost)
    {
      mOOutput = pOOutput;
      mOHost = pOHost;
    }

    public int CurrentTheme { get; private set; }
    public int NewTheme { get; private set; }

    /// <summary>The dungeon theme the frame wants.</summary>
    protected abstract int fDungeonTheme(UWMusicFrame pOFrame);

    /// <summary>Called when the current piece has ended.</summary>
    protected virtual void fPieceEnded()
    {
    }

    public void Reset()
    {
      mOOutput.Stop();
      CurrentTheme = 0;
      NewTheme = 0;
    }

    public void Tick()
    {
      UWMusicFrame lOFrame = mOHost.Frame;
      bool lbEnded = mOOutput.IsReady && !mOOutput.IsPlaying;
      if (lbEnded && CurrentTheme > 0)
        fPieceEnded();
      int liWanted = fWanted(lOFrame);
      if (liWanted <= 0)
      {
        if (CurrentTheme > 0 || NewTheme > 0)
          Reset();
        return;
      }
      // Another theme waits in NewTheme for the piece to end; combat starts at once.
      NewTheme = liWanted != CurrentTheme ? liWanted : 0;
      if (NewTheme > 0 && (lbEnded || (NewTheme == CombatTheme && mOOutput.IsReady)))
      {
        CurrentTheme = NewTheme;
        NewTheme = 0;
        mOOutput.Play(CurrentTheme);
      }
      else if (lbEnded)
        mOOutput.Play(CurrentTheme);
    }

    private int fWanted(UWMusicFrame pOFrame)
    {
      if (!pOFrame.MusicEnabled || pOFrame.OutsideWorld || pOFrame.CutscenePlaying)
        return 0;
      if (pOFrame.MenuOpen)
        return MenuTheme;
      if (!pOFrame.HasWorld)
        return 0;
      if (pOFrame.WeaponDrawn)
        return CombatTheme;
      if (pOFrame.MapOpen || pOFrame.ConversationOpen)
        return CurrentTheme;
      return fDungeonTheme(pOFrame);
    }
  }

  /// <summary>UW1's director: the dungeon moves to its next theme each time a piece ends.</summary>
  public sealed class UWMusicDirectorUw1 : UWMusicDirector
  {
    public const int DungeonThemes = 4;
    private int miDungeonTheme = FirstDungeonTheme;

    public UWMusicDirectorUw1(IUWMusicOutput pOOutput, IUWMusicHost pOHost) : base(pOOutput, pOHost)
    {
    }

    protected override int fDungeonTheme(UWMusicFrame pOFrame) => miDungeonTheme;

    protected override void fPieceEnded()
    {
      if (CurrentTheme == miDungeonTheme)
        miDungeonTheme = FirstDungeonTheme + ((miDungeonTheme - FirstDungeonTheme + 1) % DungeonThemes);
    }
  }

  /// <summary>UW2's director: the dungeon plays the theme of the frame's world while the game screen is up.</summary>
  public sealed class UWMusicDirectorUw2 : UWMusicDirector
  {
    public const int LevelsPerWorld = 8;

    public UWMusicDirectorUw2(IUWMusicOutput pOOutput, IUWMusicHost pOHost) : base(pOOutput, pOHost)
    {
    }

    protected override int fDungeonTheme(UWMusicFrame pOFrame)
    {
      return pOFrame.GameScreenUp ? FirstDungeonTheme + ((pOFrame.Level - 1) / LevelsPerWorld) : CurrentTheme;
    }
  }
}
