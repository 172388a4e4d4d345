using System.IO;
using UWDataImport.Audio;

namespace UWDataImport
{
  /// <summary>The two games whose data the program plays.</summary>
  public enum UWGame { UW1, UW2 }

  /// <summary>What the loaded data says about its game.</summary>
  public sealed class UWGameData
  {
    public IUWGameProfile Profile { get; set; }
  }

  /// <summary>The rules that differ between the two games.</summary>
  public interface IUWGameProfile
  {
    UWGame Game { get; }
    UWSoundProfile Sound { get; }
    UWMotionProfile Motion { get; }
    IUWMusicDirector CreateMusicDirector(IUWMusicOutput pOOutput, IUWMusicHost pOHost);
  }

  /// <summary>The one profile class, serving both games.</summary>
  public sealed class UWGameProfile : IUWGameProfile
  {
    public UWGameProfile(UWGame peGame)
    {
      Game = peGame;
    }

    public UWGame Game { get; }
    public UWSoundProfile Sound { get; } = new UWSoundProfile();
    public UWMotionProfile Motion { get; } = new UWMotionProfile();

    public IUWMusicDirector CreateMusicDirector(IUWMusicOutput pOOutput, IUWMusicHost pOHost)
    {
      if (Game == UWGame.UW2)
        return new UWMusicDirectorUw2(pOOutput, pOHost);
      return new UWMusicDirectorUw1(pOOutput, pOHost);
    }
  }

  /// <summary>How a game's effect indices play.</summary>
  public sealed class UWSoundProfile
  {
    /// <summary>No remap table is known, so both games play the index as given.</summary>
    public int PlayedEffect(int piEffect)
    {
      return piEffect;
    }
  }

  /// <summary>How a game's terrain treats the player.</summary>
  public sealed class UWMotionProfile
  {
    /// <summary>Dragon skin boots spare the wearer from lava.</summary>
    public bool LavaSpares(bool pbDragonSkinBoots)
    {
      return pbDragonSkinBoots;
    }
  }

  /// <summary>The game being played: its profile and, in UW2, the player record.</summary>
  public sealed class UWGameSession
  {
    public static UWGameSession Current { get; private set; }
    public IUWGameProfile Game { get; private set; }
    public byte[] PlayerFileUw2 { get; private set; }

    /// <summary>Begins a session on the loaded data; UW2's record is read from SAVE1/PLAYER.DAT, the first save.</summary>
    public static UWGameSession Begin(DataImport pOData)
    {
      string lsPlayer = Path.Combine(pOData.Folder, "SAVE1", "PLAYER.DAT");
      Current = new UWGameSession
      {
        Game = pOData.GameData.Profile,
        PlayerFileUw2 = pOData.Game == UWGame.UW2 && File.Exists(lsPlayer) ? File.ReadAllBytes(lsPlayer) : null
      };
      return Current;
    }
  }

  /// <summary>Which game's world runs.</summary>
  public static class UWGameRun
  {
    public static bool IsSecondGameWorld => UWGameSession.Current != null && UWGameSession.Current.Game.Game == UWGame.UW2;
  }

  /// <summary>The game clock's state.</summary>
  public static class UWGameClock
  {
    /// <summary>Set by the game while the player is outside the world.</summary>
    public static bool IsOutsideTheWorld;
  }
}
