// Stand-in for the two classes of the GenesisBook mod that Planet.cs looks up by reflection: the
// planet focus and the fuels that burn without oxygen. Not the mod's code.
using System.Collections.Generic;

namespace ProjectGenesis.Patches;

public static class PlanetFocusPatches
{
    /// <summary>Each planet's focus item, by planet id, as the host sets it.</summary>
    public static readonly Dictionary<int, int> Focus = new();

    public static bool ContainsFocus(int planetId, int focusItemId) =>
        Focus.TryGetValue(planetId, out var item) && item == focusItemId;
}

public static class FuelRodPatches
{
    /// <summary>The mask-1 fuels that burn without oxygen: Hydrogen and Energetic graphite.</summary>
    public static int[] FuelCells = { 1120, 1109 };
}
