// The stand-in game's world: a small data set (items, generators, veins, recipes, planets) and the
// game's generator and belt windows that the plugin clones. The figures are the stand-in's own.
// The host calls Start once, as the game would have loaded before any plugin runs.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start fills the static tables that the plugin reads: LDB's items, veins and recipes;
/// ItemProto.fuelNeeds, indexed by fuel mask, where masks 1, 2 and 4 have lists and 0 and 3 are
/// null; and Planets. It then builds the UI and sets GameMain.isRunning, and until it runs those
/// tables and UIRoot.instance stay null. Item marks an item productive whenever its heat value is
/// above zero. When a story name is passed, Item uses it as Name, while name keeps the plain name.
/// The data holds edge cases: an item and a recipe on grid 0, an iron vein group with amount 0 on
/// planet 101, and a gas item id on planet 104 that no item has.
/// </summary>
public static class StandInGame
{
    public static PlanetData[] Planets;

    /// <summary>Loads the data set, builds the game UI with both windows closed and starts the game.</summary>
    public static void Start()
    {
        var thermal = Generator(1, 36_000);
        LDB.items = new ProtoSet<ItemProto>
        {
            dataArray = new[]
            {
                Item(1000, "Water"), Item(1001, "Iron ore"), Item(1004, "Titanium ore"), Item(1106, "Titanium ingot"),
                Item(1121, "Deuterium"), Item(1122, "Antimatter"), Item(1208, "Critical photon"),
                Item(1141, "Proliferator Mk.I"), Item(1142, "Proliferator Mk.II"), Item(1143, "Proliferator Mk.III"),
                Item(1006, "Coal", 2_700_000), Item(1007, "Crude oil", 4_000_000), Item(1114, "Refined oil", 4_400_000),
                Item(1120, "Hydrogen", 8_000_000), Item(1109, "Energetic graphite", 6_300_000),
                Item(1801, "Hydrogen fuel rod", 75_000_000), Item(1802, "Deuteron fuel rod", 600_000_000),
                Item(1803, "Antimatter fuel rod", 7_500_000_000),
                Item(6001, "Book of Genesis", 1_000_000, story: "创世之书"), Item(1099, "Hidden fuel", 1_000_000, grid: 0),
                Item(2204, "Thermal Power Plant", prefab: thermal),
                Item(2211, "Mini Fusion Power Plant", prefab: Generator(2, 150_000)),
                Item(2210, "Artificial Star", prefab: Generator(4, 1_200_000)),
                Item(2208, "Ray Receiver", prefab: new PrefabDesc { isPowerGen = true, gammaRayReceiver = true, powerProductId = 1208 }),
            },
        };
        ItemProto.fuelNeeds = new[] { null, new[] { 1006, 1007, 1114, 1120, 1109, 6001, 1099 }, new[] { 1801, 1802 }, null, new[] { 1803 } };
        LDB.veins = new ProtoSet<VeinProto>
        {
            dataArray = new[]
            {
                new VeinProto { ID = (int)EVeinType.Iron, MiningItem = 1001 }, new VeinProto { ID = (int)EVeinType.Titanium, MiningItem = 1004 },
                new VeinProto { ID = (int)EVeinType.Coal, MiningItem = 1006 }, new VeinProto { ID = (int)EVeinType.Oil, MiningItem = 1007 },
            },
        };
        LDB.recipes = new ProtoSet<RecipeProto>
        {
            dataArray = new[]
            {
                Recipe(new[] { 1007 }, 1114, 1120), Recipe(new[] { 1006 }, 1109), Recipe(new[] { 1004 }, 1106),
                Recipe(new[] { 1120, 1106 }, 1801), Recipe(new[] { 1121, 1106 }, 1802), Recipe(new[] { 1208 }, 1122),
                Recipe(new[] { 1122, 1120, 1106 }, 1803),
                new RecipeProto { GridIndex = 0, Items = Array.Empty<int>(), Results = new[] { 1802 } },
            },
        };
        Planets = new[]
        {
            new PlanetData
            {
                id = 101, waterItemId = 1000,
                veinGroups = new[] { Vein(EVeinType.Iron), Vein(EVeinType.Coal), Vein(EVeinType.Oil), Vein(EVeinType.Titanium), new VeinGroup { type = EVeinType.Iron } },
            },
            new PlanetData { id = 102, gasItems = new[] { 1120, 1121 } },
            new PlanetData { id = 103 },
            new PlanetData { id = 104, waterItemId = 1000, veinGroups = new[] { Vein(EVeinType.Coal), Vein(EVeinType.Titanium) }, gasItems = new[] { 7019 } },
        };
        BuildUI();
        GameMain.isRunning = true;
    }

    static ItemProto Item(int id, string name, long heat = 0, int grid = 1, string story = null, PrefabDesc prefab = null) =>
        new() { ID = id, Name = story ?? name, name = name, GridIndex = grid, HeatValue = heat, Productive = heat > 0, prefabDesc = prefab, iconSprite = new Sprite { name = name } };

    static PrefabDesc Generator(int fuelMask, long perTick) =>
        new() { isPowerGen = true, fuelMask = fuelMask, genEnergyPerTick = perTick, useFuelPerTick = perTick };

    static RecipeProto Recipe(int[] items, params int[] results) => new() { GridIndex = 1, Items = items, Results = results };

    static VeinGroup Vein(EVeinType type) => new() { type = type, amount = 100_000 };

    static GameObject Node(Transform parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
        go.transform.SetParent(parent, false);
        return go;
    }

    static Text Label(Transform parent, string name, string text)
    {
        var label = Node(parent, name, typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    static UIButton.Transition[] Transitions(params Graphic[] targets) =>
        targets.Select(t => new UIButton.Transition { target = t }).ToArray();

    // The generator window and the belt window, closed, under the game UI.
    static void BuildUI()
    {
        var root = Node(null, "UI Root", typeof(UIRoot));
        UIRoot.instance = root.GetComponent<UIRoot>();
        var game = UIRoot.instance.uiGame = Node(root.transform, "Game UI", typeof(UIGame)).GetComponent<UIGame>();
        game.active = true;

        var window = Node(game.transform, "Power Generator Window", typeof(UIPowerGeneratorWindow));
        game.generatorWindow = window.GetComponent<UIPowerGeneratorWindow>();
        var panel = Node(window.transform, "panel-bg", typeof(Image));
        var box = Node(panel.transform, "btn-box").transform;
        Node(box, "menu-wnd-btn", typeof(Image), typeof(Button));
        Node(box, "close-wnd-btn", typeof(Image), typeof(Button));
        Label(panel.transform, "title-text", "Power Generator").gameObject.AddComponent<Localizer>().stringKey = "power-generator";

        var slot = Node(Node(window.transform, "produce-2").transform, "fuel").transform;
        Node(slot, "circle-fg", typeof(Image));
        Node(Node(slot, "fuel-icon", typeof(Image)).transform, "glow", typeof(Image));
        Node(slot, "button", typeof(Button), typeof(UIButton));
        Label(slot, "count", "0");

        var boost = Node(window.transform, "boost-switch", typeof(Image), typeof(UIButton), typeof(UISwitch));
        var toggle = boost.GetComponent<UISwitch>();
        toggle.barImg = boost.GetComponent<Image>();
        toggle.thumbImg = Node(boost.transform, "thumb", typeof(Image)).GetComponent<Image>();
        toggle.thumbRectTrans = toggle.thumbImg.rectTransform;
        toggle.uiButton = boost.GetComponent<UIButton>();
        toggle.uiButton.transitions = Transitions(toggle.barImg, toggle.thumbImg);
        Label(boost.transform, "label", "Boost");

        var ray = Node(Node(window.transform, "ray-receiver").transform, "switch-button-1", typeof(Image), typeof(Button), typeof(UIButton));
        ray.GetComponent<UIButton>().transitions = Transitions(ray.GetComponent<Image>(), Label(ray.transform, "text", "Photon generation"));

        var desc = Node(Node(window.transform, "power-network-desc").transform, "desc-group").transform;
        Label(desc, "label-1", "Power network");
        Label(desc, "value-1", "0 W");
        Label(window.transform, "state-text", "Running");
        Node(window.transform, "power-icon", typeof(Image));
        window.SetActive(false);

        var belt = Node(game.transform, "Belt Window", typeof(UIBeltWindow));
        game.beltWindow = belt.GetComponent<UIBeltWindow>();
        var number = Node(belt.transform, "number-input", typeof(Image), typeof(InputField), typeof(UIButton));
        number.GetComponent<InputField>().textComponent = Label(number.transform, "text", "");
        number.GetComponent<UIButton>().transitions = Transitions(number.GetComponent<Image>());
        belt.SetActive(false);
    }
}
