using System;

namespace UWDataImport.UWData
{
  /// <summary>
  ///   Swimming and lava rules for the player: a swim counter that rises while the skill check
  ///   fails and leads to drowning damage, and random lava hits rolled over elapsed time.
  /// </summary>
  public sealed class UWPlayerTerrainRules
  {
    public const int SwimCounterOnEntering = 0x60;
    public const int SwimCounterCheckThreshold = 0x50;
    public const int SwimCounterRiseLimit = 0x8C;
    public const int SwimCounterDrownThreshold = 0x78;

    /// <summary>
    ///   A catch-up deeper than this is clamped, not carried.
    /// </summary>
    public const int LavaBacklogTicks = 0x40;

    public const int LavaRollTicks = 8;
    public const int LavaHitOneIn = 5;

    public const int LavaHitDamage = 1;

    private bool mbWasSwimming;

    private long mlLavaNow;
    private long mlNextLavaRoll;
    private bool mbLavaRunning;

    public int SwimCounter { get; private set; }

    public void LoadSwimCounter(int piCounter)
    {
      // Masked to a byte; any nonzero counter counts as already swimming, so the next
      // UpdateSwimming(true) keeps it instead of resetting it.
      SwimCounter = piCounter & 0xFF;
      mbWasSwimming = SwimCounter > 0;
    }

    public void UpdateSwimming(bool pbSwimming)
    {
      // The counter resets only when the swimming state changes, so it keeps rising across steps
      // spent in the water.
      if (pbSwimming == mbWasSwimming)
        return;

      SwimCounter = pbSwimming ? SwimCounterOnEntering : 0;
      mbWasSwimming = pbSwimming;
    }

    /// <summary>
    ///   One swimming step's decision; returns the drowning damage.
    /// </summary>
    public int SwimCheck(int piSkill, int piLoad)
    {
      // Entering sets 0x60, above this 0x50 threshold, so the first step in water already runs the
      // check.
      if (SwimCounter <= SwimCounterCheckThreshold)
        return 0;

      UWRulesVitals.SwimRules lxSwim = UWRules.Current.Vitals.Swim;
      UWSkillCheck.ResultEnum luResult = UWSkillCheck.Check(piSkill, piLoad);

      // The counter rises only on a failed check and only while below RiseBelow; the dice count is
      // 3 minus the result's value, and the mask keeps a byte.
      if (!UWSkillCheck.IsSuccess(luResult) && SwimCounter < lxSwim.RiseBelow)
        SwimCounter = (SwimCounter + UWRandom.RollDice(3 - (int)luResult, 4)) & 0xFF;

      if (SwimCounter <= lxSwim.DrownAbove)
        return 0;

      // A second, separate skill check sets the damage; a bonus of zero means no drowning damage
      // this step.
      int liBonus = 2 - (int)UWSkillCheck.Check(piSkill, piLoad);
      if (liBonus == 0)
        return 0;

      return UWRandom.RollDice(2, liBonus + 2);
    }

    /// <summary>
    ///   Advances the lava clock and returns the number of lava hits rolled.
    /// </summary>
    public int TickLava(int piPitTicks, bool pbOnLava, bool pbDragonSkinBoots, int piIntervalTicks,
      double pdChance)
    {
      // Pit ticks accumulate even off lava, and negative deltas are ignored.
      mlLavaNow += Math.Max(0, piPitTicks);

      // Stopping the run makes the next lava entry roll at once, with no backlog.
      if (!pbOnLava || UWGameSession.Current.Game.Motion.LavaSpares(pbDragonSkinBoots))
      {
        mbLavaRunning = false;
        return 0;
      }

      // A backlog of more than 0x40 ticks is dropped: now 200 and next roll 100 restart at 200,
      // giving one roll rather than a catch-up.
      if (!mbLavaRunning || (mlNextLavaRoll < mlLavaNow - LavaBacklogTicks))
        mlNextLavaRoll = mlLavaNow;
      mbLavaRunning = true;

      // At least one tick, or the loop below would never end.
      int liTicks = Math.Max(1, piIntervalTicks);
      int liThreshold = RollThreshold(pdChance);
      int liHits = 0;
      // One roll for each interval due, including one at the current tick; with interval 8 and
      // next equal to now, one roll and next becomes now plus 8.
      while (mlLavaNow >= mlNextLavaRoll)
      {
        mlNextLavaRoll += liTicks;
        if (UWRandom.Next(0x8000) < liThreshold)
          liHits++;
      }
      return liHits;
    }

    public static int RollThreshold(double pdChance)
    {
      // Written this way so NaN, zero and negative chances all give 0, never a hit.
      if (!(pdChance > 0.0))
        return 0;
      if (pdChance >= 1.0)
        return 0x8000;

      // Rounded up so any positive chance can hit: 0.2 gives 6553.6, so 6554.
      return (int)Math.Ceiling(pdChance * 0x8000);
    }

    /// <summary>
    ///   Half rounds to even; anything below one rounds to at least one.
    /// </summary>
    public static int SecondsToTicks(float pfSeconds)
    {
      // 256 ticks per second: 1.5 s gives 384, and 0.001 s gives 0, raised to 1.
      return Math.Max(1, UWRounding.HalfToEven(pfSeconds * 256f));
    }
  }
}
