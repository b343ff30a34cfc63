// Stand-ins for the game's own classes that the plugin uses (global namespace, as the game has
// them): its UI roots and windows, buttons and switches, game state, proto tables and the power
// generator's fuel rule. Written from the plugin's calls; they are not the game's code.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ManualBehaviour : MonoBehaviour
{
    public bool active;
}

public class UIRoot : MonoBehaviour
{
    public static UIRoot instance;
    public UIGame uiGame;
}

public class UIGame : ManualBehaviour
{
    public UIPowerGeneratorWindow generatorWindow;
    public UIBeltWindow beltWindow;
}

public class UIPowerGeneratorWindow : ManualBehaviour
{
}

public class UIBeltWindow : ManualBehaviour
{
}

public class UIButton : MonoBehaviour
{
    public enum ItemTipType { Default, Other }

    public class Tip
    {
        public int itemId, itemCount, itemInc;
        public ItemTipType type;
        public string tipTitle = "", tipText = "";
    }

    public class Transition
    {
        public Graphic target;
        public Color normalColor, mouseoverColor, pressedColor, disabledColor, highlightColorOverride;
        public bool alphaOnly;
        public float mouseoverSize = 1, pressedSize = 1, highlightSizeMultiplier = 1;
    }

    public Tip tips = new();
    public Transition[] transitions = Array.Empty<Transition>();
    public bool highlighted;
}

public class UISwitch : MonoBehaviour
{
    public Image barImg;
    public Color offBarColor, onBarColor;
    public RectTransform thumbRectTrans;
    public Image thumbImg;
    public UIButton uiButton;
    public bool isOn;

    public event Action<bool> onToggle;

    public void SetToggleNoEvent(bool on)
    {
        isOn = on;
        barImg.color = on ? onBarColor : offBarColor;
    }

    /// <summary>A click flips the switch and raises onToggle.</summary>
    public void Click()
    {
        SetToggleNoEvent(!isOn);
        onToggle?.Invoke(isOn);
    }
}

public class Localizer : MonoBehaviour
{
    public string stringKey;
}

public static class GameMain
{
    public static bool isRunning, isPaused;
    public static PlanetData localPlanet;
}

public static class DSPGame
{
    public static bool IsMenuDemo;
}

public static class VFInput
{
    /// <summary>True while a text field has focus.</summary>
    public static bool inputing;
}

public class Proto
{
    public int ID;
}

public class ProtoSet<T> where T : Proto
{
    public T[] dataArray;

    public T Select(int id) => dataArray.FirstOrDefault(p => p?.ID == id);
}

public static class LDB
{
    public static ProtoSet<ItemProto> items;
    public static ProtoSet<VeinProto> veins;
    public static ProtoSet<RecipeProto> recipes;
}

public class ItemProto : Proto
{
    /// <summary>The fuels that each fuel mask accepts, indexed by the mask.</summary>
    public static int[][] fuelNeeds;
    public string Name, name;
    public int GridIndex;
    public PrefabDesc prefabDesc;
    public Sprite iconSprite;
    public long HeatValue;
    public bool Productive;
}

public class PrefabDesc
{
    public bool isPowerGen, gammaRayReceiver;
    public int fuelMask, powerProductId;
    public long genEnergyPerTick, useFuelPerTick;
}

/// <summary>A vein proto's ID is its vein type.</summary>
public class VeinProto : Proto
{
    public int MiningItem;
}

public enum EVeinType { None, Iron, Titanium, Coal, Oil }

public struct VeinGroup
{
    public EVeinType type;
    public long amount;

    public bool isNull => type == EVeinType.None;
}

public class RecipeProto : Proto
{
    public int GridIndex;
    public int[] Items, Results;
}

public class PlanetData
{
    public int id;
    public VeinGroup[] veinGroups;
    public int waterItemId;
    public int[] gasItems;
}

public static class Cargo
{
    /// <summary>40 × (1 + the proliferator's fuel bonus), for levels 0 to 10.</summary>
    public static readonly int[] incFastDivisionNumerator = { 40, 45, 48, 49, 50, 51, 52, 53, 54, 55, 56 };
}

public struct PowerGeneratorComponent
{
    public long genEnergyPerTick, useFuelPerTick;
    public short fuelMask, fuelId, curFuelId, fuelCount;
    public bool productive;
    public byte fuelIncLevel;

    /// <summary>
    /// Energy per tick of a generator that holds fuel, raised by the proliferator level when the
    /// fuel is productive; 0 without fuel.
    /// </summary>
    public long EnergyCap_Fuel() =>
        curFuelId <= 0 || fuelCount <= 0 ? 0
        : productive ? genEnergyPerTick * Cargo.incFastDivisionNumerator[fuelIncLevel] / 40
        : genEnergyPerTick;
}
