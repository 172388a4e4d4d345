/*
 * Computes this variant's player rules from dungeon level arithmetic, where each eight dungeon
 * levels form one world. Experience gains are halved, and halved again once the character outgrows
 * the world, while the gate tests the total after the gain against a hard ceiling and the award
 * cap. Staying awake, passing out and trap targets read the current session's player record, with
 * false or level 1 when there is none.
 */
namespace UWDataImport.UWData
{
  /// <summary>
  ///   Original UW2 arithmetic belonging directly to Player methods.
  /// </summary>
  public sealed class UWPlayerVariantUw2 : IUWPlayerVariant
  {
    public const int ExperienceCeiling = 0x7FFF0;

    private const int LevelsPerWorld = 8;

    public const int CycleTicks = 30;

    public const int LevelUpMessage = 162;

    public const int TickLength = 20;

    private const int BedrollLine = 23;
    private const int BedLine = 24;

    public const int AcademyWorld = 5;
    public const int AcademyManaColumn = 25;

    public int LongCycleTicks
    {
      get { return CycleTicks; }
    }

    public int LevelUpString
    {
      get { return LevelUpMessage; }
    }

    public int TickSeconds
    {
      get { return TickLength; }
    }

    public int ExplorationWeight(int piDungeonLevel)
    {
      // Divides the level directly, without first subtracting one as the other methods do, so
      // levels 0 to 7 weigh 1 and 8 to 15 weigh 2.
      return (piDungeonLevel / LevelsPerWorld) + 1;
    }

    public bool HasOrbLair
    {
      get { return false; }
    }

    /// <summary>
    ///   Above the experience ceiling the gain is discarded; up to the award cap it counts
    ///   with levels, beyond that without.
    /// </summary>
    public UWExperienceGateEnum ExperienceGate(UWRulesExperience pORules, int piExperience,
      int piGain)
    {
      // Tests the total after the gain, so a gain that would cross the ceiling gives Ignore as a
      // whole.
      if (piExperience + piGain > ExperienceCeiling)
        return UWExperienceGateEnum.Ignore;
      return (piExperience + piGain <= pORules.AwardCap)
        ? UWExperienceGateEnum.Count
        : UWExperienceGateEnum.CountWithoutLevels;
    }

    public int ExperienceGain(int piGain, int piDungeonLevel, int piCharacterLevel)
    {
      // Positive gains get UWRandom.Next(2) added before halving; if that roll is 0 or 1, a gain
      // of 5 becomes 2 or 3.
      int liGain = (piGain > 0)
        ? (piGain + UWRandom.Next(2)) / 2
        : piGain;
      // Dungeon level 9 is world 1, so from character level 5 up a gain of 6 becomes 4.
      return (((piDungeonLevel - 1) / LevelsPerWorld) * 2 + 2 < piCharacterLevel)
        ? (liGain / 2) + 1
        : liGain;
    }

    public bool MaySleepAt(UWRules pORules, int piDungeonLevel)
    {
      return true;
    }

    private static bool fIsInPits
    {
      get { return (UWGameSession.Current != null) && UWPlayerRecordUw2.IsInPits(UWGameSession.Current.PlayerFileUw2); }
    }

    public bool IsHeldAwake
    {
      get { return fIsInPits; }
    }

    public int CampLine(int piHow)
    {
      switch (piHow)
      {
        case 2: return BedLine;
        case 1: return BedrollLine;
        default: return 16;
      }
    }

    public bool PassingOutKills
    {
      get { return fIsInPits; }
    }

    public bool HasGaramonDreams
    {
      get { return false; }
    }

    public int TrapDetectTarget()
    {
      return UWObjectSpellRulesUw2.DetectTarget(fDungeonLevel);
    }

    public int TrapDisarmTarget()
    {
      return UWObjectSpellRulesUw2.DisarmTarget(fDungeonLevel);
    }

    private static int fDungeonLevel
    {
      get { return (UWGameSession.Current == null || UWGameSession.Current.PlayerFileUw2 == null) ? 1 : UWPlayerRecordUw2.Level(UWGameSession.Current.PlayerFileUw2); }
    }

    public bool MayRestoreMana(int piDungeonLevel, int piTileX)
    {
      if (piDungeonLevel <= 0)
        return true;
      // Level 41 gives world 5, level 1 in that world; level 48 gives world 5, level 8.
      int liWorld = (piDungeonLevel - 1) / LevelsPerWorld;
      int liLevelInWorld = ((piDungeonLevel - 1) % LevelsPerWorld) + 1;
      // Only the academy world limits mana: its first level allows it, its last level from column
      // 25 on, and the levels between never.
      return liWorld != AcademyWorld ||
        liLevelInWorld <= 1 || (liLevelInWorld >= LevelsPerWorld && piTileX >= AcademyManaColumn);
    }
  }
}
