/*
 * Supplies this variant's player rules as plain values and short formulas: most members return
 * constants, experience and sleeping depend on their arguments, and trap detection and disarming
 * share one difficulty. The class keeps no state, so calls can come in any order.
 */
namespace UWDataImport.UWData
{
  /// <summary>
  ///   Original UW1 constants needed directly by UW1-only Player branches.
  /// </summary>
  public sealed class UWPlayerVariantUw1 : IUWPlayerVariant
  {
    public const int TrapCheckDifficulty = 8;

    public const int LevelUpMessage = 148;

    public int LongCycleTicks
    {
      get { return 24; }
    }

    public int LevelUpString
    {
      get { return LevelUpMessage; }
    }

    public int TickSeconds
    {
      get { return 21; }
    }

    public int ExplorationWeight(int piDungeonLevel)
    {
      return piDungeonLevel;
    }

    public bool HasOrbLair
    {
      get { return true; }
    }

    public UWExperienceGateEnum ExperienceGate(UWRulesExperience pORules, int piExperience,
      int piGain)
    {
      // Compares the experience held before the gain, not the total after it, so the award that
      // crosses the cap still counts.
      return piExperience <= pORules.AwardCap
        ? UWExperienceGateEnum.Count
        : UWExperienceGateEnum.Ignore;
    }

    public int ExperienceGain(int piGain, int piDungeonLevel, int piCharacterLevel)
    {
      // Full gain while the character level is at most twice the dungeon level plus two; dungeon
      // level 3 allows up to level 8, and at level 9 a gain of 10 becomes 1 + 5 = 6.
      return (piDungeonLevel * 2 + 2 >= piCharacterLevel)
        ? piGain
        : 1 + (piGain / 2);
    }

    public bool MaySleepAt(UWRules pORules, int piDungeonLevel)
    {
      return piDungeonLevel != UWLevelIds.Number(pORules.Levels.Void);
    }

    public bool IsHeldAwake
    {
      get { return false; }
    }

    public int CampLine(int piHow)
    {
      return 16;
    }

    public bool PassingOutKills
    {
      get { return false; }
    }

    public bool HasGaramonDreams
    {
      get { return true; }
    }

    public int TrapDetectTarget()
    {
      return TrapCheckDifficulty;
    }

    public int TrapDisarmTarget()
    {
      return TrapCheckDifficulty;
    }

    public bool MayRestoreMana(int piDungeonLevel, int piTileX)
    {
      return true;
    }
  }
}
