using System;

namespace UWDataImport.UWData
{
  /// <summary>The rules tables of the session's game.</summary>
  public sealed class UWRules
  {
    // The void is UW1's ninth level and the first level of UW2's ninth world.
    private static readonly UWRules msOUw1 = new UWRules(8);
    private static readonly UWRules msOUw2 = new UWRules(64);

    private UWRules(int piVoid)
    {
      Levels = new UWRulesLevels { Void = piVoid };
    }

    public static UWRules Current => UWGameSession.Current.Game.Game == UWGame.UW2 ? msOUw2 : msOUw1;
    public UWRulesVitals Vitals { get; } = new UWRulesVitals();
    public UWRulesLevels Levels { get; }
    public UWRulesExperience Experience { get; } = new UWRulesExperience();
  }

  /// <summary>The player's vital limits.</summary>
  public sealed class UWRulesVitals
  {
    public SwimRules Swim { get; } = new SwimRules();

    /// <summary>The swim counter's limits.</summary>
    public sealed class SwimRules
    {
      public readonly int RiseBelow = UWPlayerTerrainRules.SwimCounterRiseLimit;
      public readonly int DrownAbove = UWPlayerTerrainRules.SwimCounterDrownThreshold;
    }
  }

  /// <summary>The level ids the rules name.</summary>
  public sealed class UWRulesLevels
  {
    public int Void;
  }

  /// <summary>The experience limits; no cap is known from the data, so it is half UW2's ceiling.</summary>
  public sealed class UWRulesExperience
  {
    public readonly int AwardCap = UWPlayerVariantUw2.ExperienceCeiling / 2;
  }

  /// <summary>Level ids as dungeon level numbers.</summary>
  public static class UWLevelIds
  {
    public static int Number(int piId) => piId + 1;
  }

  /// <summary>A skill roll against a load.</summary>
  public static class UWSkillCheck
  {
    public enum ResultEnum { CriticalFailure = 0, Failure = 1, Success = 2, CriticalSuccess = 3 }

    /// <summary>The skill less the load, plus 0 to 30, less 15: from 0 a success, 10 away from it critical.</summary>
    public static ResultEnum Check(int piSkill, int piLoad)
    {
      int liMargin = piSkill - piLoad + UWRandom.Next(31) - 15;
      if (liMargin >= 10)
        return ResultEnum.CriticalSuccess;
      if (liMargin >= 0)
        return ResultEnum.Success;
      return liMargin > -10 ? ResultEnum.Failure : ResultEnum.CriticalFailure;
    }

    public static bool IsSuccess(ResultEnum peResult) => peResult >= ResultEnum.Success;
  }

  /// <summary>The game's random numbers.</summary>
  public static class UWRandom
  {
    private static readonly Random msORandom = new Random();

    /// <summary>0 to n - 1.</summary>
    public static int Next(int piCount) => msORandom.Next(piCount);

    /// <summary>The sum of count dice of the given sides.</summary>
    public static int RollDice(int piCount, int piSides)
    {
      int liSum = 0;
      for (int liDie = 0; liDie < piCount; liDie++)
        liSum += Next(piSides) + 1;
      return liSum;
    }
  }

  /// <summary>Rounding as the game does it.</summary>
  public static class UWRounding
  {
    public static int HalfToEven(float pfValue) => (int)Math.Round(pfValue, MidpointRounding.ToEven);
  }

  /// <summary>What an experience gain counts for.</summary>
  public enum UWExperienceGateEnum { Ignore, Count, CountWithoutLevels }

  /// <summary>The player rules that differ between the games.</summary>
  public interface IUWPlayerVariant
  {
    int LongCycleTicks { get; }
    int LevelUpString { get; }
    int TickSeconds { get; }
    int ExplorationWeight(int piDungeonLevel);
    bool HasOrbLair { get; }
    UWExperienceGateEnum ExperienceGate(UWRulesExperience pORules, int piExperience, int piGain);
    int ExperienceGain(int piGain, int piDungeonLevel, int piCharacterLevel);
    bool MaySleepAt(UWRules pORules, int piDungeonLevel);
    bool IsHeldAwake { get; }
    int CampLine(int piHow);
    bool PassingOutKills { get; }
    bool HasGaramonDreams { get; }
    int TrapDetectTarget();
    int TrapDisarmTarget();
    bool MayRestoreMana(int piDungeonLevel, int piTileX);
  }

  /// <summary>UW2's player record; the plainest layout keeps the 1-based dungeon level in its first byte.</summary>
  public static class UWPlayerRecordUw2
  {
    public const int LevelOffset = 0;
    public const int PitsWorld = 7;

    public static int Level(byte[] pyRecord) => pyRecord == null || pyRecord.Length <= LevelOffset ? 1 : pyRecord[LevelOffset];

    /// <summary>The pits are the eighth world, eight levels to a world.</summary>
    public static bool IsInPits(byte[] pyRecord) => Level(pyRecord) > 0 && (Level(pyRecord) - 1) / 8 == PitsWorld;
  }

  /// <summary>UW2's trap targets; the plainest rule adds the level's world to UW1's 8, and 2 more to disarm.</summary>
  public static class UWObjectSpellRulesUw2
  {
    public static int DetectTarget(int piLevel) => UWPlayerVariantUw1.TrapCheckDifficulty + Math.Max(0, piLevel - 1) / 8;

    public static int DisarmTarget(int piLevel) => DetectTarget(piLevel) + 2;
  }
}
