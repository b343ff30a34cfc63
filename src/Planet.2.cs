/*
 * Reports whether an optional planet-focus feature is present, gives the bonus a focus grants to
 * plants of some fuel masks, and lists the items a planet can supply. The focus check is looked up
 * by reflection on first use and then cached. Producible seeds a set from the planet's resources
 * before Calc.Closure expands it through recipes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace PowerPlantCalc;

public static class Planet
{
    private static Func<int, int, bool> containsFocus;

    /// <summary>
    /// This is set before the lookup, so a missing method is searched for only once; containsFocus
    /// then stays null and HasFocusSystem reports false.
    /// </summary>
    private static bool focusLooked;

    public static bool HasFocusSystem => Focus() != null;

    private static Func<int, int, bool> Focus()
    {
        if (focusLooked)
        {
            return containsFocus;
        }
        focusLooked = true;
        MethodInfo m = AccessTools.Method("ProjectGenesis.Patches.PlanetFocusPatches:ContainsFocus");
        if (m != null)
        {
            // Binding throws if the found method is not a static method taking two ints and
            // returning bool.
            containsFocus = (Func<int, int, bool>)Delegate.CreateDelegate(typeof(Func<int, int, bool>), m);
        }
        return containsFocus;
    }

    public static double FocusMultiplier(PlanetData p, int fuelMask)
    {
        int focus;
        double bonus;
        switch (fuelMask)
        {
            case 1: focus = 6524; bonus = 1.2; break;
            case 2: focus = 6529; bonus = 1.2; break;
            case 16: focus = 6527; bonus = 1.1; break;
            default: return 1.0;
        }
        // Other fuel masks, a null planet or a missing focus system all give 1.0, which means no
        // bonus.
        return p != null && Focus() != null && Focus()(p.id, focus) ? bonus : 1.0;
    }

    // Items obtainable on a planet from its veins, water, gases and any ray receiver's output,
    // plus everything recipes can make from those.
    public static HashSet<int> Producible(PlanetData p)
    {
        var have = new HashSet<int>();
        foreach (VeinGroup group in p.veinGroups ?? new VeinGroup[0])
        {
            VeinProto vein = group.isNull || group.amount <= 0 ? null : LDB.veins.Select((int)group.type);
            if (vein != null && vein.MiningItem > 0)
            {
                have.Add(vein.MiningItem);
            }
        }
        if (p.waterItemId > 0) have.Add(p.waterItemId);
        foreach (int g in p.gasItems ?? new int[0]) if (g > 0) have.Add(g);
        foreach (ItemProto it in LDB.items.dataArray)
        {
            if (it?.prefabDesc != null && it.prefabDesc.gammaRayReceiver && it.prefabDesc.powerProductId > 0)
            {
                have.Add(it.prefabDesc.powerProductId);
            }
        }
        // Only recipes with a positive GridIndex, inputs and at least one result can extend the
        // set.
        var recipes = LDB.recipes.dataArray
            .Where(r => r != null && r.GridIndex > 0 && r.Items != null && r.Results != null && r.Results.Length > 0)
            .Select(r => (r.Items, r.Results))
            .ToList();
        return Calc.Closure(have, recipes);
    }
}
