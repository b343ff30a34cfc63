/*
 * Turns a plant's stats into fuel use per plant, plants needed and total power for a wanted fuel
 * rate, and RateForPower reuses that Result for a wanted power. Closure and Power stand alone:
 * Closure finds the items reachable through recipes, and Power writes watts with unit prefixes.
 */
using System.Linq;
using System.Collections.Generic;

namespace PowerPlantCalc;

public static class Calc
{
    public static readonly int[] IncLevels = { 0, 1, 2, 4 };
    public static readonly string[] Units = { "W", "kW", "MW", "GW", "TW", "PW" };

    public static Result Run(
        long genEnergyPerTick,
        long useFuelPerTick,
        int fuelMask,
        int fuelId,
        long heatValue,
        bool productive,
        int incLevel,
        double ratePerMinute,
        double focusMultiplier = 1.0)
    {
        var gen = new PowerGeneratorComponent
        {
            genEnergyPerTick = genEnergyPerTick,
            useFuelPerTick = useFuelPerTick,
            fuelMask = (short)fuelMask,
            fuelId = (short)fuelId,
            curFuelId = (short)fuelId,
            fuelCount = 1,
            productive = productive,
            fuelIncLevel = (byte)incLevel,
        };

        long genCap = (long)(gen.EnergyCap_Fuel() * focusMultiplier);
        // A default Result has every figure zero, and returning it here also keeps the divisions
        // below from dividing by zero.
        if (genCap <= 0 || heatValue <= 0 || genEnergyPerTick <= 0)
        {
            return default;
        }

        // Fuel energy per tick at full load is the cap over energy per tick, times fuel per tick.
        // When productive, this is also scaled by 40 over the table entry for incLevel, which must
        // be a valid index into that table.
        double perMachine = productive
            ? ((double)genCap * useFuelPerTick * 40) / ((double)genEnergyPerTick * Cargo.incFastDivisionNumerator[incLevel])
            : ((double)genCap * useFuelPerTick) / genEnergyPerTick;

        var r = new Result
        {
            PerMachine = perMachine * 3600 / heatValue,
            MachinePower = genCap * 60.0,
        };
        // For example, 30 per minute with PerMachine 10 needs 3 machines, which draw 3 ×
        // MachinePower in total.
        r.Machines = ratePerMinute / r.PerMachine;
        r.TotalPower = r.Machines * r.MachinePower;
        return r;
    }

    public static double RateForPower(Result r, double watts) =>
        r.MachinePower > 0 ? watts / r.MachinePower * r.PerMachine : 0;

    /// <summary>
    /// Passes repeat until one adds nothing, and the given set is filled in place and returned. A
    /// recipe with no inputs always adds its results, because All is true on an empty list.
    /// </summary>
    public static HashSet<int> Closure(
        HashSet<int> have,
        IList<(int[] items, int[] results)> recipes)
    {
        bool grew = true;
        while (grew)
        {
            grew = false;
            foreach (var (items, results) in recipes)
            {
                if (items.All(have.Contains))
                {
                    foreach (int r in results)
                    {
                        grew |= have.Add(r);
                    }
                }
            }
        }
        return have;
    }

    public static string Power(double watts)
    {
        int unit = 0;
        while (System.Math.Abs(watts) >= 1000 && unit < Units.Length - 1)
        {
            watts /= 1000;
            unit++;
        }
        return watts.ToString("0.##") + " " + Units[unit];
    }
}
