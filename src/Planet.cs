/*
 * Answers planet-specific questions: which fuels a generator can burn there, how much a planet
 * focus boosts a generator, and which items the planet can make. Optional data from another loaded
 * assembly is read by reflection on first use and then cached. If that type or member is absent,
 * fuel lists stay unfiltered and every focus multiplier is 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace PowerPlantCalc;

public static class Planet
{
    public const int GasFuelMask = 1 << 4;
    public static bool HasFocusSystem => Focus() != null;

    static Func<int, int, bool> containsFocus;
    /// <summary>
    /// Each flag is set before its lookup runs, so a failed or empty lookup is never retried.
    /// </summary>
    static bool focusLooked;
    static int[] oxygenFreeFuels;
    static bool fuelsLooked;

    static Type FindTypeQuiet(string name)
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // Passing false makes a missing type return null instead of throwing. The first
            // assembly that has the type wins.
            var type = assembly.GetType(name, false);
            if (type != null) return type;
        }
        return null;
    }

    public static int[] AcceptedFuels(PlanetData p, int mask)
    {
        // A negative or out-of-range mask, or a missing table, gives an empty list rather than an
        // index error.
        if (mask < 0 || ItemProto.fuelNeeds == null || mask >= ItemProto.fuelNeeds.Length) return Array.Empty<int>();
        if (p == null) return ItemProto.fuelNeeds[mask];
        if (!fuelsLooked)
        {
            fuelsLooked = true;
            try { oxygenFreeFuels = FindTypeQuiet("ProjectGenesis.Patches.FuelRodPatches")?.GetField("FuelCells", AccessTools.all)?.GetValue(null) as int[]; }
            catch (Exception) { oxygenFreeFuels = null; }
        }
        return Calc.Accepted(ItemProto.fuelNeeds[mask], mask, p.gasItems, oxygenFreeFuels);
    }

    static Func<int, int, bool> Focus()
    {
        if (focusLooked) return containsFocus;
        focusLooked = true;
        try
        {
            var method = FindTypeQuiet("ProjectGenesis.Patches.PlanetFocusPatches")?.GetMethod("ContainsFocus", AccessTools.all);
            // With throwOnBindFailure set to false, a method whose signature differs yields null
            // instead of an exception.
            if (method != null) containsFocus = (Func<int, int, bool>)Delegate.CreateDelegate(typeof(Func<int, int, bool>), method, false);
        }
        catch (Exception) { containsFocus = null; }
        return containsFocus;
    }

    public static double FocusMultiplier(PlanetData p, int fuelMask)
    {
        int item; double bonus;
        switch (fuelMask)
        {
            case 1: item = 6524; bonus = 1.2; break;
            case 2: item = 6529; bonus = 1.2; break;
            case GasFuelMask: item = 6527; bonus = 1.1; break;
            default: return 1;
        }
        // Needs both a planet and the delegate. The delegate is called with the planet id and the
        // item id picked above.
        return p != null && Focus() != null && Focus()(p.id, item) ? bonus : 1;
    }

    /// <summary>
    /// Seeds the set with the mined item of every non-empty vein group, the water and gas items,
    /// and the product of every gamma-ray receiver. It then closes the set over recipes with a
    /// positive grid index. p must not be null.
    /// </summary>
    public static HashSet<int> Producible(PlanetData p)
    {
        var items = new HashSet<int>();
        foreach (var group in p.veinGroups ?? Array.Empty<VeinGroup>())
        {
            if (group.isNull || group.amount <= 0) continue;
            var vein = LDB.veins.Select((int)group.type);
            if (vein != null && vein.MiningItem > 0) items.Add(vein.MiningItem);
        }
        if (p.waterItemId > 0) items.Add(p.waterItemId);
        foreach (var g in p.gasItems ?? Array.Empty<int>()) if (g > 0) items.Add(g);
        foreach (var it in LDB.items.dataArray)
            if (it?.prefabDesc != null && it.prefabDesc.gammaRayReceiver && it.prefabDesc.powerProductId > 0)
                items.Add(it.prefabDesc.powerProductId);

        var recipes = LDB.recipes.dataArray.Where(r => r != null && r.GridIndex > 0 && r.Items != null && r.Results != null && r.Results.Length > 0)
                                           .Select(r => (r.Items, r.Results)).ToList();
        return Calc.Closure(items, recipes);
    }
}
