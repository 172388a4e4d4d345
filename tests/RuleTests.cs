/*
 * Tests the terrain and game-variant rules after a restart with GameFolder.Start, which loads
 * UWRules.Current and, for UW2, a player record holding one given byte. The terrain rules are new
 * objects that hold the swim counter; the lava and timing helpers are checked with fixed numbers.
 * The UW2 variant is built once and still gives new results after the second restart, so it reads
 * the player record on each call.
 */
using UWDataImport.UWData;
using Xunit;

public class RuleTests
{
    [Fact]
    public void SwimmingRaisesTheCounterOnFailedChecksAndDrownsPastTheLimit()
    {
        GameFolder.Start(false);
        UWPlayerTerrainRules lORules = new UWPlayerTerrainRules();
        lORules.LoadSwimCounter(0x170);
        lORules.UpdateSwimming(true);
        // 0x170 comes back as 0x70, its low byte.
        Assert.Equal(0x70, lORules.SwimCounter);
        Assert.Equal(0, lORules.SwimCheck(100, 0));
        // A check that passes deals no damage and leaves the counter alone.
        Assert.Equal(0x70, lORules.SwimCounter);

        int liDamage = 0;

        for (int liStep = 0; liStep < 20; liStep++)
        {
            liDamage = lORules.SwimCheck(0, 100);
        }

        Assert.InRange(lORules.SwimCounter, 0x8C, 0x8C + 11);
        Assert.InRange(liDamage, 2, 8);
        lORules.UpdateSwimming(false);
        lORules.UpdateSwimming(true);
        // Leaving the water and entering it again sets the counter to 0x60.
        Assert.Equal(0x60, lORules.SwimCounter);
    }

    [Fact]
    public void LavaRollsHitsOverElapsedTicksAndSparesTheBoots()
    {
        GameFolder.Start(false);
        UWPlayerTerrainRules lORules = new UWPlayerTerrainRules();
        // Even zero elapsed ticks gives one hit; 16 ticks at 8 per hit gives two.
        Assert.Equal(1, lORules.TickLava(0, true, false, 8, 1.0));
        Assert.Equal(2, lORules.TickLava(16, true, false, 8, 1.0));
        // A gap of 200 ticks still gives one hit, not 25.
        Assert.Equal(1, lORules.TickLava(200, true, false, 8, 1.0));
        Assert.Equal(0, lORules.TickLava(8, true, true, 8, 1.0));
        Assert.Equal(0, lORules.TickLava(8, true, false, 8, 0.0));
        // 0.2 times 32768 is 6553.6, rounded to 6554; NaN gives 0.
        Assert.Equal(6554, UWPlayerTerrainRules.RollThreshold(0.2));
        Assert.Equal(0, UWPlayerTerrainRules.RollThreshold(double.NaN));
        // Seconds become ticks at 256 per second: 1.5 times 256 is 384, and 0.256 is raised to 1.
        Assert.Equal(384, UWPlayerTerrainRules.SecondsToTicks(1.5f));
        Assert.Equal(1, UWPlayerTerrainRules.SecondsToTicks(0.001f));
        // Halves round to even: 2.5 ticks gives 2 and 3.5 gives 4.
        Assert.Equal((2, 4), (UWPlayerTerrainRules.SecondsToTicks(2.5f / 256f), UWPlayerTerrainRules.SecondsToTicks(3.5f / 256f)));
    }

    [Fact]
    public void Uw1VariantGatesExperienceAtTheCapAndRefusesSleepInTheVoid()
    {
        GameFolder.Start(false);
        UWPlayerVariantUw1 lOVariant = new UWPlayerVariantUw1();
        UWRules lORules = UWRules.Current;
        Assert.Equal(UWExperienceGateEnum.Count, lOVariant.ExperienceGate(lORules.Experience, lORules.Experience.AwardCap, 50));
        Assert.Equal(UWExperienceGateEnum.Ignore, lOVariant.ExperienceGate(lORules.Experience, lORules.Experience.AwardCap + 1, 0));
        Assert.Equal((6, 10), (lOVariant.ExperienceGain(10, 3, 9), lOVariant.ExperienceGain(10, 3, 8)));
        // Sleep is refused on level index 9 and allowed on 8.
        Assert.False(lOVariant.MaySleepAt(lORules, 9));
        Assert.True(lOVariant.MaySleepAt(lORules, 8));
    }

    [Fact]
    public void Uw2VariantReadsThePitsAndTrapTargetsFromThePlayerRecord()
    {
        // The player record's byte is 57 here, and 9 after the second restart.
        GameFolder.Start(true, 57);
        UWPlayerVariantUw2 lOVariant = new UWPlayerVariantUw2();
        Assert.True(lOVariant.IsHeldAwake && lOVariant.PassingOutKills);
        Assert.Equal((15, 17), (lOVariant.TrapDetectTarget(), lOVariant.TrapDisarmTarget()));
        GameFolder.Start(true, 9);
        Assert.False(lOVariant.IsHeldAwake);
        Assert.Equal(9, lOVariant.TrapDetectTarget());

        UWRulesExperience lOExperience = UWRules.Current.Experience;
        Assert.Equal(UWExperienceGateEnum.CountWithoutLevels, lOVariant.ExperienceGate(lOExperience, lOExperience.AwardCap, 1));
        Assert.Equal(UWExperienceGateEnum.Ignore, lOVariant.ExperienceGate(lOExperience, UWPlayerVariantUw2.ExperienceCeiling, 1));
        Assert.Equal(3, lOVariant.ExperienceGain(10, 9, 5));
        // The four cases pair a first value of 41, 42 or 48 with a second one; 48 with 25 passes
        // and 48 with 24 does not.
        Assert.Equal((true, false, true, false), (lOVariant.MayRestoreMana(41, 0), lOVariant.MayRestoreMana(42, 30), lOVariant.MayRestoreMana(48, 25), lOVariant.MayRestoreMana(48, 24)));
        Assert.Equal((23, 24, 16), (lOVariant.CampLine(1), lOVariant.CampLine(2), lOVariant.CampLine(0)));
    }
}
