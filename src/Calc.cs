/*
 * Computes fuel use and plant counts for a fuel-burning generator, and formats the numbers for
 * display. Run builds a single-fuel generator to read its output. From that it derives per-machine
 * use, machine count and total power. RateForPower and WholePlants work from the Result that Run
 * returns. Closure expands a set of item ids through recipes, and Power and Rate turn numbers into
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PowerPlantCalc;

public static class Calc
{
    public static readonly int[] IncLevels = { 0, 1, 2, 4 };
    public static readonly string[] Units = { "W", "kW", "MW", "GW", "TW", "PW" };

    public static Result Run(long genEnergyPerTick, long useFuelPerTick, int fuelMask, int fuelId,
                             long heatValue, bool productive, int incLevel, double ratePerMinute, double focusMultiplier = 1)
    {
        // Clamps the level into the array's index range, so a negative or too-large value never
        // throws.
        int level = Math.Max(0, Math.Min(incLevel, Cargo.incFastDivisionNumerator.Length - 1));
        var plant = new PowerGeneratorComponent
        {
            genEnergyPerTick = genEnergyPerTick, useFuelPerTick = useFuelPerTick,
            fuelMask = (short)fuelMask, fuelId = (short)fuelId, curFuelId = (short)fuelId, fuelCount = 1,
            productive = productive, fuelIncLevel = (byte)level,
        };
        long machinePower = (long)(plant.EnergyCap_Fuel() * focusMultiplier);
        // Any zero or negative input yields an all-default Result, whose zero MachinePower makes
        // RateForPower return 0.
        if (machinePower <= 0 || heatValue <= 0 || genEnergyPerTick <= 0) return default;

        int numerator = Cargo.incFastDivisionNumerator[level];
        // Example without proliferation: machinePower 1000, useFuelPerTick 2 and genEnergyPerTick
        // 500 give 4 per tick. With heatValue 3600, PerMachine is 4 * 3600 / 3600 = 4.
        double usedPerTick = productive && numerator > 0
            ? (double)machinePower * useFuelPerTick * 40 / ((double)genEnergyPerTick * numerator)
            : (double)machinePower * useFuelPerTick / genEnergyPerTick;

        var result = new Result { PerMachine = usedPerTick * 3600 / heatValue, MachinePower = machinePower * 60 };
        result.Machines = ratePerMinute / result.PerMachine;
        result.TotalPower = result.Machines * result.MachinePower;
        return result;
    }

    /// <summary>
    /// The negated comparison also sends a NaN MachinePower to 0. Example: watts 5e6, MachinePower
    /// 2e6 and PerMachine 3 give 7.5.
    /// </summary>
    public static double RateForPower(Result r, double watts) =>
        !(r.MachinePower > 0) ? 0 : watts / r.MachinePower * r.PerMachine;

    public static int[] Accepted(int[] all, int mask, int[] gases, int[] withoutOxygen) =>
        mask == 1 && withoutOxygen != null && !(gases?.Contains(7019) ?? false) ? withoutOxygen : all;

    /// <summary>
    /// Grows the given set in place and returns that same set. Each pass adds the results of every
    /// recipe whose inputs are all present, and a recipe with no inputs always fires. The loop
    /// stops after a pass that adds nothing.
    /// </summary>
    public static HashSet<int> Closure(HashSet<int> have, IList<(int[] items, int[] results)> recipes)
    {
        bool grew = true;
        while (grew)
        {
            grew = false;
            foreach (var (items, results) in recipes)
                if (items.All(have.Contains))
                    foreach (var result in results) grew |= have.Add(result);
        }
        return have;
    }

    public static string Power(double watts)
    {
        int u = 0;
        // Example: 2,500,000 is divided twice and prints "2.5 MW". Values past the last unit stay
        // in PW.
        while (Math.Abs(watts) >= 1000 && u < Units.Length - 1) { watts /= 1000; u++; }
        return $"{watts.ToString("0.##", CultureInfo.InvariantCulture)} {Units[u]}";
    }

    /// <summary>
    /// Small positive values would format as "0", so they show "&lt;0.01" instead.
    /// </summary>
    public static string Rate(double v) => v > 0 && v < 0.005 ? "<0.01" : v.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Multiplying by a factor just under one lets float noise such as 3.0000000001 round up to 3,
    /// not 4. Any positive count gives at least one plant.
    /// </summary>
    public static double WholePlants(double machines) => !(machines > 0) ? 0 : Math.Max(1, Math.Ceiling(machines * 0.999999999999));
}
