using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using ProjectGenesis.Patches;
using Xunit;

namespace PowerPlantCalc.Tests;

// The rules under the jobs, called directly.
public class CalcRules
{
    // A Thermal Power Plant burning Coal.
    static Result Thermal(bool productive, int incLevel, double focus = 1, long heat = 2_700_000, long gen = 36_000, int fuelId = 1006) =>
        Calc.Run(gen, 36_000, 1, fuelId, heat, productive, incLevel, 60, focus);

    [Fact]
    public void RunIgnoresTheProliferatorForAFuelThatIsNotProductive()
    {
        // The fuel is not productive, so level 4 is ignored. 2.16 MW burns 2.16 / 2.7 = 0.8 Coal a
        // second, or 48 a minute. 60 a minute then needs 1.25 machines and yields 60 × 2.7 MJ / 60
        // s = 2.7 MW.
        var r = Thermal(false, 4);
        Assert.Equal((48, 2_160_000, 1.25, 2_700_000), (r.PerMachine, r.MachinePower, r.Machines, r.TotalPower));
    }

    [Fact]
    public void RunRaisesThePowerOfAProductiveFuelAtTheSameUse()
    {
        // Level 4 gives 1.25 × 2.16 = 2.7 MW and level 99 gives 1.4 × 2.16 = 3.024 MW, both at 48
        // a minute, so a level beyond the others still gives a value. A focus of 1.2 scales use
        // and power alike.
        var mk3 = Thermal(true, 4);
        var pastTheTable = Thermal(true, 99);
        var focused = Thermal(true, 0, 1.2);
        Assert.Equal((48, 2_700_000), (mk3.PerMachine, mk3.MachinePower));
        Assert.Equal((48, 3_024_000), (pastTheTable.PerMachine, pastTheTable.MachinePower));
        // Rounding to nine places absorbs the float error of 48 × 1.2.
        Assert.Equal((57.6, 2_592_000), (Math.Round(focused.PerMachine, 9), focused.MachinePower));
    }

    [Theory]
    [InlineData(0, 36_000, 1006)]
    [InlineData(2_700_000, 0, 1006)]
    [InlineData(2_700_000, 36_000, 0)]
    public void RunGivesNothingWithoutHeatGenerationOrFuel(long heat, long gen, int fuelId)
    {
        // Zero heat, zero generation or fuel id 0 each give the default Result, with every field
        // zero.
        Assert.Equal(default, Thermal(true, 0, heat: heat, gen: gen, fuelId: fuelId));
    }

    [Fact]
    public void RateForPowerScalesTheUseAndIsZeroWithoutPower()
    {
        // 10 MW / 2.16 MW is 4.63 machines, and × 48 that is 222.22 a minute. Zero or NaN power
        // per machine gives 0.
        Assert.Equal(222.22, Math.Round(Calc.RateForPower(new Result { PerMachine = 48, MachinePower = 2_160_000 }, 10e6), 2));
        Assert.Equal(0, Calc.RateForPower(default, 10e6));
        Assert.Equal(0, Calc.RateForPower(new Result { PerMachine = 48, MachinePower = double.NaN }, 10e6));
    }

    [Theory]
    [InlineData(1, new[] { 1120 }, false)]
    [InlineData(1, null, false)]
    [InlineData(1, new[] { 7019 }, true)]
    [InlineData(2, new[] { 1120 }, true)]
    public void AcceptedTakesTheOxygenFreeFuelsForMask1WithoutOxygen(int mask, int[] gases, bool all)
    {
        int[] full = { 1006, 1120 }, withoutOxygen = { 1120 };
        // Assert.Same requires the very array passed in, never a copy. Mask 1 gets the oxygen-free
        // list when the gases are null or lack 7019. Any other case, or no oxygen-free list at
        // all, gets the full list.
        Assert.Same(all ? full : withoutOxygen, Calc.Accepted(full, mask, gases, withoutOxygen));
        Assert.Same(full, Calc.Accepted(full, mask, gases, null));
    }

    [Fact]
    public void ClosureAddsWhatRecipesMakeUntilNothingMoreCan()
    {
        // 2→3 comes before 1→2, so 3 appears only on a later pass. The recipe with no inputs adds
        // 9 at once, and 4→5 never fires.
        var recipes = new List<(int[] items, int[] results)> { (new[] { 2 }, new[] { 3 }), (new[] { 1 }, new[] { 2 }), (new int[0], new[] { 9 }), (new[] { 4 }, new[] { 5 }) };
        var have = new HashSet<int> { 1 };
        // The same set that was passed in is filled in place and returned.
        Assert.Same(have, Calc.Closure(have, recipes));
        Assert.Equal(new[] { 1, 2, 3, 9 }, have.OrderBy(i => i));
    }

    /// <summary>
    /// Negative watts scale by their size, and nothing scales past PW, so 5e18 W is 5000 PW.
    /// </summary>
    [Theory]
    [InlineData(999, "999 W")]
    [InlineData(2_400_000, "2.4 MW")]
    [InlineData(-2_500, "-2.5 kW")]
    [InlineData(5e18, "5000 PW")]
    public void PowerScalesToTheLargestUnitUpToPW(double watts, string text) => Assert.Equal(text, Calc.Power(watts));

    /// <summary>
    /// Values show two decimals, a positive rate under 0.01 shows as &lt;0.01, and zero stays plain
    /// 0.
    /// </summary>
    [Theory]
    [InlineData(222.2222, "222.22")]
    [InlineData(0.001, "<0.01")]
    [InlineData(0, "0")]
    public void RateShowsTwoDecimalsAndMarksTinyRates(double rate, string text) => Assert.Equal(text, Calc.Rate(rate));

    /// <summary>
    /// 3.0000000000001 counts as 3, not 4. Other fractions round up, and negative or NaN counts
    /// give 0.
    /// </summary>
    [Theory]
    [InlineData(3.0000000000001, 3)]
    [InlineData(4.63, 5)]
    [InlineData(0.2, 1)]
    [InlineData(-1, 0)]
    [InlineData(double.NaN, 0)]
    public void WholePlantsRoundsUpPastFloatNoise(double machines, double plants) => Assert.Equal(plants, Calc.WholePlants(machines));
}

public class LangRules
{
    [Fact]
    public void TextsAreEnglishBeforeTheConfigAndPastAnArray()
    {
        var config = new ConfigFile("no such file.cfg");
        try
        {
            Plugin.language = null;
            Assert.Equal("Power Plant Calculator", Lang.T("title"));
            // A value past the texts' array, here 7, falls back to English.
            Plugin.language = config.Bind("General", "Language", Language.Turkish, "");
            Assert.Equal("Santral Hesaplayıcı", Lang.T("title"));
            Plugin.language = config.Bind("General", "Language", (Language)7, "");
            Assert.Equal("Power Plant Calculator", Lang.T("title"));
        }
        finally
        {
            // Plugin.language is static and shared by all tests, so it is set back to null, the
            // English state, even when an assert fails.
            Plugin.language = null;
        }
    }
}

public class PlanetRules
{
    public PlanetRules() => StandInGame.Start();

    [Fact]
    public void ProducibleGrowsFromLiveVeinsWaterGasesAndRayReceiversThroughShownRecipes()
    {
        // Coal with amount 0 counts as exhausted, while oil at amount 5 counts. 1208 comes in
        // through the Ray Receiver in the item data. No 1106 is reachable, so no fuel rod is.
        var planet = new PlanetData
        {
            id = 1, waterItemId = 1000, gasItems = new[] { 1121 },
            veinGroups = new[] { new VeinGroup { type = EVeinType.Coal, amount = 0 }, new VeinGroup { type = EVeinType.Oil, amount = 5 } },
        };
        // Oil makes refined oil and hydrogen, critical photons antimatter; the hidden recipe's
        // deuteron fuel rod and anything from the exhausted coal stay out.
        Assert.Equal(new[] { 1000, 1007, 1114, 1120, 1121, 1122, 1208 }, Planet.Producible(planet).OrderBy(i => i));
    }

    [Fact]
    public void AcceptedFuelsFollowsTheMaskAndTheOxygen()
    {
        // Masks 5 and -1 lie outside fuelNeeds and give nothing. With no planet, or with 7019
        // among the gases, mask 1 gets its whole list. Without 7019 it keeps only 1120 and 1109.
        Assert.Empty(Planet.AcceptedFuels(null, 5));
        Assert.Empty(Planet.AcceptedFuels(null, -1));
        Assert.Equal(ItemProto.fuelNeeds[1], Planet.AcceptedFuels(null, 1));
        Assert.Equal(new[] { 1120, 1109 }, Planet.AcceptedFuels(new PlanetData { gasItems = new[] { 1120 } }, 1));
        Assert.Equal(ItemProto.fuelNeeds[1], Planet.AcceptedFuels(new PlanetData { gasItems = new[] { 7019 } }, 1));
    }

    [Theory]
    [InlineData(6524, 1, 1.2)]
    [InlineData(6529, 2, 1.2)]
    [InlineData(6527, 16, 1.1)]
    [InlineData(6524, 2, 1)]
    [InlineData(6524, 4, 1)]
    public void FocusMultiplierBoostsTheMaskThatThePlanetFocusPairs(int focus, int mask, double multiplier)
    {
        var planet = new PlanetData { id = 900 };
        // Focus is a static map keyed by planet id, so the entry for 900 outlives each case until
        // the next overwrites it. A null planet always gives 1.
        PlanetFocusPatches.Focus[planet.id] = focus;
        Assert.Equal(multiplier, Planet.FocusMultiplier(planet, mask));
        Assert.Equal(1, Planet.FocusMultiplier(null, mask));
    }
}
