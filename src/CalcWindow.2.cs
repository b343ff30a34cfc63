/*
 * Builds and runs a calculator window cloned from the game's generator detail window. Toggle
 * builds it once, then shows or hides it. Build takes template widgets and lays out two filter
 * switches, a card grid of fuel-burning generators, and a lower section with fuel circles, mode
 * buttons, proliferator rings, an amount box with unit buttons and five result rows. RebuildCards
 * reads the local planet, filters generators, places cards four per row, then moves the lower
 * section below them and calls SelectGen, which fills the fuel grid, resizes the window and calls
 * Refresh. All state is in static fields shared by these steps, and the template fields set by
 * Build must exist before any helper runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PowerPlantCalc;

public static partial class CalcWindow
{
    /// <summary>
    /// Build runs only while win is still null. Each time the window is shown it is moved last
    /// among its siblings so it draws on top, and the cards are rebuilt so the current planet and
    /// filters apply.
    /// </summary>
    public static void Toggle()
    {
        if (win == null) Build();
        win.SetActive(!win.activeSelf);
        if (win.activeSelf) { win.transform.SetAsLastSibling(); RebuildCards(); }
    }

    // ---------- 列表 ----------

    /// <summary>烧燃料的发电机，且在物品栏里有格子</summary>
    private static IEnumerable<ItemProto> Generators()
        => LDB.items.dataArray.Where(i =>
            i?.prefabDesc != null && i.prefabDesc.isPowerGen
            && i.prefabDesc.fuelMask > 0 && i.prefabDesc.useFuelPerTick > 0
            && i.prefabDesc.fuelMask < ItemProto.fuelNeeds.Length && i.GridIndex > 0);

    /// <summary>这个发电机能烧的燃料；只看本星球时只留这里能造出来的</summary>
    private static ItemProto[] Fuels(ItemProto g)
        => (ItemProto.fuelNeeds[g.prefabDesc.fuelMask] ?? Array.Empty<int>())
            .Where(id => producible == null || producible.Contains(id))
            .Select(id => LDB.items.Select(id)).Where(i => i != null && !IsLoreItem(i)).ToArray();

    /// <summary>剧情物品不算燃料</summary>
    private static bool IsLoreItem(ItemProto i)
        => i.Name == "创世之书" || i.Name == "虚空之书" || i.Name == "起源之书" || (i.Name?.StartsWith("开发者日志") ?? false);

    /// <summary>
    /// With onlyFocus on, the planet's multiplier for this generator's fuel mask must be above 1. A
    /// generator also needs at least one fuel left after Fuels filters by the producible set and
    /// drops lore items.
    /// </summary>
    private static bool Visible(ItemProto g)
        => (!onlyFocus || Planet.FocusMultiplier(planet, g.prefabDesc.fuelMask) > 1) && Fuels(g).Length > 0;

    // ---------- 界面 ----------

    private const float Width = 620, CardW = 150, CardH = 132, CardsTop = -100;
    /// <summary>
    /// Stays null until Build runs, so Toggle uses it as the built flag.
    /// </summary>
    private static GameObject win;
    private static GameObject fuelTpl, switchTpl, buttonTpl;
    private static RectTransform root, cardsRoot, fuelSection, fuelGrid, modeRow, inputRow, results;
    private static Text labelTpl, valueTpl, fuelTitle, emptyText, amountLabel, perMinText;
    private static InputField amountInput;
    private static readonly List<Text> resultValues = new();
    /// <summary>
    /// Each circle is paired with its item. Both lists are cleared and refilled whenever cards or
    /// the fuel grid are rebuilt, so entries match the circles that exist.
    /// </summary>
    private static readonly List<(ItemProto item, Image ring)> genRings = new(), fuelRings = new();
    private static readonly List<Image> incRings = new();
    private static readonly List<UIButton> modeButtons = new(), unitButtons = new();
    /// <summary>
    /// The current selection. It is kept across rebuilds while it is still in the new list;
    /// otherwise it becomes the first entry, or null when the list is empty.
    /// </summary>
    private static ItemProto gen, fuel;
    private static int incIndex; // 0/1/2/3 → Calc.IncLevels
    /// <summary>
    /// Index into Calc.Units, set by the unit buttons; starts at 3.
    /// </summary>
    private static int unitIndex = 3;
    private static bool powerMode;
    /// <summary>
    /// Y of the bottom of the card area, which is negative. RebuildCards sets it and SelectGen uses
    /// it to size the window.
    /// </summary>
    private static float cardsBottom;
    private static bool onlyFocus, onlyPlanet;
    private static PlanetData planet;
    private static HashSet<int> producible; // null 表示不限

    private static void Build()
    {
        // Every template comes from this window. If a Find path does not match its hierarchy, Find
        // returns null and the .gameObject or GetComponent call after it throws.
        var src = UIRoot.instance.uiGame.generatorWindow.transform;
        fuelTpl = src.Find("produce-2/fuel").gameObject;
        switchTpl = src.Find("boost-switch").gameObject;
        buttonTpl = src.Find("ray-receiver/switch-button-1").gameObject;
        labelTpl = src.Find("power-network-desc/desc-group/label-1").GetComponent<Text>();
        valueTpl = src.Find("power-network-desc/desc-group/value-1").GetComponent<Text>();

        // 整棵详情窗复制出来当外框，除了 panel-bg 里面的东西全扔掉
        win = Object.Instantiate(src.gameObject, src.parent, false);
        win.name = "Power Plant Calculator";
        // DestroyImmediate removes the copied window component at once, while Destroy would wait
        // until the end of the frame.
        Object.DestroyImmediate(win.GetComponent<UIPowerGeneratorWindow>());
        // Destroy is deferred, so these children still exist for the rest of this call. Positions
        // are set by hand, so they do not disturb the layout.
        foreach (Transform c in win.transform)
            if (c.name != "panel-bg") Object.Destroy(c.gameObject);
        Object.Destroy(win.transform.Find("panel-bg/btn-box/menu-wnd-btn").gameObject);
        StripLocalizers(win); // 复制出来的标题带着 localizer 组件，活着就把换好的文字洗回去

        // 关闭按钮留着（右上角那个），点了只是藏起来
        var close = win.transform.Find("panel-bg/btn-box/close-wnd-btn").GetComponent<Button>();
        // A new event drops any listeners copied from the template, so clicking only hides the
        // window.
        close.onClick = new Button.ButtonClickedEvent();
        close.onClick.AddListener(() => win.SetActive(false));
        var title = win.transform.Find("panel-bg/title-text").GetComponent<Text>();
        title.text = Lang.T("title");
        title.rectTransform.sizeDelta = new Vector2(400, title.rectTransform.sizeDelta.y);
        root = (RectTransform)win.transform;
        root.anchoredPosition = new Vector2(0, 330);

        // 两个筛选开关
        Switch(new Vector2(20, -50), Lang.T("onlyFocus"), on => { onlyFocus = on; RebuildCards(); });
        Switch(new Vector2(320, -50), Lang.T("onlyPlanet"), on => { onlyPlanet = on; RebuildCards(); });

        // 中间：发电机卡片
        NewText(labelTpl, root, new Vector2(20, -76), new Vector2(400, 20), TextAnchor.MiddleLeft, Lang.T("plants"));
        // The card area and the empty message share the same top edge. Only one of them has
        // content at a time.
        cardsRoot = NewRect("cards", root, new Vector2(0, CardsTop), new Vector2(Width, 10));
        emptyText = NewText(labelTpl, root, new Vector2(20, CardsTop), new Vector2(580, 40), TextAnchor.UpperLeft, "");
        emptyText.horizontalOverflow = HorizontalWrapMode.Wrap;

        // 底下：选了一个再出现
        fuelSection = NewRect("fuel-section", root, Vector2.zero, new Vector2(Width, 10));
        // Children of fuelSection use positions relative to it. RebuildCards moves the whole
        // section to cardsBottom.
        fuelTitle = NewText(labelTpl, fuelSection, new Vector2(20, 0), new Vector2(580, 20), TextAnchor.MiddleLeft, "");
        fuelGrid = NewRect("fuel-grid", fuelSection, new Vector2(0, -24), new Vector2(Width, 10));

        // The mode, input and result rows start at zero. SelectGen moves them below the fuel grid
        // once the fuel count is known.
        modeRow = NewRect("mode-row", fuelSection, Vector2.zero, new Vector2(Width, 44));
        modeButtons.Add(TextButton(modeRow, new Vector2(20, -8), new Vector2(140, 28), Lang.T("modeFuel"), () => SetMode(false)));
        modeButtons.Add(TextButton(modeRow, new Vector2(166, -8), new Vector2(140, 28), Lang.T("modePower"), () => SetMode(true)));
        NewText(labelTpl, modeRow, new Vector2(330, -12), new Vector2(90, 20), TextAnchor.MiddleLeft, Lang.T("proliferator"));
        int[] incItems = { 0, 1141, 1142, 1143 };
        // Ring i sits at x = 420 + 46·i, so the fourth ring is at 558.
        for (int i = 0; i < incItems.Length; i++)
        {
            // Copies the loop variable so each lambda keeps its own index instead of the final
            // value of i.
            var index = i;
            var ring = Circle(modeRow, new Vector2(420 + i * 46, -3), 38, LDB.items.Select(incItems[i]), () => { incIndex = index; Refresh(); });
            // Circle returns the ring, so its parent is the circle's root and "button" is the
            // ring's sibling. This overwrites the tip title Circle set from the item name.
            if (i == 0) ring.transform.parent.Find("button").GetComponent<UIButton>().tips.tipTitle = Lang.T("noProliferator");
            incRings.Add(ring);
        }

        inputRow = NewRect("input-row", fuelSection, Vector2.zero, new Vector2(Width, 30));
        amountLabel = NewText(labelTpl, inputRow, new Vector2(20, -4), new Vector2(70, 20), TextAnchor.MiddleLeft, "");
        // 数字框是传送带窗口 number-input 的克隆
        var ni = UIRoot.instance.uiGame.beltWindow.transform.Find("number-input").GetComponent<InputField>();
        amountInput = Object.Instantiate(ni, inputRow, false);
        StripLocalizers(amountInput.gameObject);
        Place((RectTransform)amountInput.transform, new Vector2(90, -4), new Vector2(80, 22));
        // New events drop the belt window's handlers from the clone.
        amountInput.onValueChanged = new InputField.OnChangeEvent();
        amountInput.onEndEdit = new InputField.EndEditEvent();
        // Allows decimal input only, up to 10 characters.
        amountInput.contentType = InputField.ContentType.DecimalNumber;
        amountInput.characterLimit = 10;
        // Every edit, including each keystroke, recalculates.
        amountInput.onValueChanged.AddListener(_ => Refresh());
        perMinText = NewText(labelTpl, inputRow, new Vector2(176, -4), new Vector2(60, 20), TextAnchor.MiddleLeft, Lang.T("perMin"));
        for (int i = 0; i < Calc.Units.Length; i++)
        {
            var index = i;
            unitButtons.Add(TextButton(inputRow, new Vector2(176 + i * 46, -3), new Vector2(42, 24),
                Calc.Units[i], () => { unitIndex = index; Refresh(); }));
        }

        // Five rows of 24 plus 10 of padding gives a height of 130.
        results = NewRect("results", fuelSection, Vector2.zero, new Vector2(Width, 5 * 24f + 10));
        string[] labels = { "usePerPlant", "powerPerPlant", "plantsNeeded", "totalFuel", "totalPower" };
        for (int i = 0; i < labels.Length; i++)
        {
            // Each label spans x 20–350 and its value is right-aligned in 330–600. resultValues
            // keeps the same order as labels.
            NewText(labelTpl, results, new Vector2(20, -i * 24), new Vector2(330, 20), TextAnchor.MiddleLeft, Lang.T(labels[i]));
            resultValues.Add(NewText(valueTpl, results, new Vector2(330, -i * 24), new Vector2(270, 20), TextAnchor.MiddleRight, ""));
        }
        // Starts in fuel mode, the same call the first mode button makes.
        SetMode(false);
    }

    /// <summary>开关本身克隆自 boost-switch，文字标签另外放在右边</summary>
    private static void Switch(Vector2 pos, string label, Action<bool> onToggle)
    {
        // The switch is parented to root, so pos is measured from the window's top-left.
        var go = Object.Instantiate(switchTpl, root, false);
        // 模板自带的标签拿掉，外面另外写一遍
        var lbl = go.transform.Find("label");
        if (lbl != null) Object.Destroy(lbl.gameObject);
        go.SetActive(true);
        var rt = (RectTransform)go.transform;
        Place(rt, pos, rt.sizeDelta);
        var sw = go.GetComponent<UISwitch>();
        // Sets the switch off without raising onToggle, which matches the false defaults of both
        // filter flags.
        sw.SetToggleNoEvent(false);
        // The handler is added after the initial state is set, so building does not trigger
        // RebuildCards.
        sw.onToggle += onToggle;

        // The label sits 46 to the right of the switch.
        NewText(labelTpl, root, pos + new Vector2(46, 2), new Vector2(250, 20), TextAnchor.MiddleLeft, label);
    }

    /// <summary>纯文字按钮</summary>
    private static UIButton TextButton(Transform parent, Vector2 pos, Vector2 size, string label, Action onClick)
    {
        var go = Object.Instantiate(buttonTpl, parent, false);
        StripLocalizers(go);
        Place((RectTransform)go.transform, pos, size);
        go.GetComponentInChildren<Text>().text = label;
        var b = go.GetComponent<Button>();
        b.onClick = new Button.ButtonClickedEvent();
        // Wraps onClick so the template's old listeners, dropped with the new event, never fire.
        b.onClick.AddListener(() => onClick());
        var ub = go.GetComponent<UIButton>();
        // Clears the template's tooltip so the button shows none.
        ub.tips.tipTitle = "";
        ub.tips.tipText = "";
        return ub;
    }

    // ---------- 发电机卡片 ----------

    private static void RebuildCards()
    {
        // The planet is read again on every rebuild, so moving between planets updates the
        // filters.
        planet = GameMain.localPlanet;
        // The producible set is only built when onlyPlanet is on and there is a planet. In every
        // other case it is null, and Fuels applies no limit.
        producible = onlyPlanet && planet != null ? Planet.Producible(planet) : null;

        foreach (Transform c in cardsRoot) Object.Destroy(c.gameObject);
        genRings.Clear();

        // Either filter needs a planet. With no local planet and a filter on, the list stays
        // empty.
        bool noPlanet = (onlyFocus || onlyPlanet) && planet == null;
        var gens = noPlanet ? Array.Empty<ItemProto>() : Generators().Where(Visible).ToArray();
        for (int i = 0; i < gens.Length; i++)
            BuildCard(gens[i], new Vector2(15 + i % 4 * (CardW + 2), -i / 4 * CardH));
        // Rows are rounded up: 5 generators give (5 + 3) / 4 = 2 rows, or 264, so cardsBottom =
        // −364. With no generators, 44 leaves room for the message and cardsBottom = −144.
        cardsBottom = CardsTop - (gens.Length > 0 ? (gens.Length + 3) / 4 * CardH : 44);

        // The cases are checked in order: no planet, no focus system, then the focus or producible
        // filter that emptied the list.
        emptyText.text = gens.Length > 0 ? ""
            : noPlanet ? Lang.T("noPlanet")
            : onlyFocus && !Planet.HasFocusSystem ? Lang.T("noGenesis")
            : onlyFocus ? Lang.T(onlyPlanet ? "noFocusOrMake" : "noFocus") : Lang.T("noMake");
        fuelSection.anchoredPosition = new Vector2(0, cardsBottom);
        if (!gens.Contains(gen)) gen = gens.FirstOrDefault();
        fuelSection.gameObject.SetActive(gen != null);
        // With nothing selected, the height covers only the cards; for example, −(−144) + 20 =
        // 164.
        if (gen != null) SelectGen(gen); else root.sizeDelta = new Vector2(Width, -cardsBottom + 20);
    }

    /// <summary>卡片：发电机图标和名字，下面每排七个燃料小图标，装不下放 +N</summary>
    private static void BuildCard(ItemProto g, Vector2 pos)
    {
        var card = NewRect($"card-{g.ID}", cardsRoot, pos, new Vector2(CardW, CardH));
        // A ring 52 wide at x 49 is centred on the 150-wide card, since 49 + 26 = 75.
        genRings.Add((g, Circle(card, new Vector2(49, 0), 52, g, () => SelectGen(g))));
        var name = NewText(labelTpl, card, new Vector2(0, -54), new Vector2(CardW, 34), TextAnchor.UpperCenter, g.name);
        name.horizontalOverflow = HorizontalWrapMode.Wrap;

        var fuels = Fuels(g);
        // Two rows of seven hold 14 icons. With more fuels, 13 are shown and the 14th slot says
        // "+N": 20 fuels give 13 icons and "+7" at x 126, y −110.
        int shown = fuels.Length > 14 ? 13 : fuels.Length;
        for (int i = 0; i < shown; i++)
        {
            // A plain image is used instead of Circle, with raycasts off, so these icons cannot be
            // clicked.
            var img = new GameObject($"fuel-{fuels[i].ID}", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            img.transform.SetParent(card, false);
            img.sprite = fuels[i].iconSprite;
            img.raycastTarget = false;
            Place(img.rectTransform, new Vector2(6 + i % 7 * 20, -90 - i / 7 * 20), new Vector2(18, 18));
        }
        if (shown < fuels.Length)
            NewText(labelTpl, card, new Vector2(6 + shown % 7 * 20, -90 - shown / 7 * 20), new Vector2(30, 18),
                TextAnchor.MiddleLeft, "+" + (fuels.Length - shown));
    }

    /// <summary>下面是这台机器自己的燃料</summary>
    private static void SelectGen(ItemProto g)
    {
        gen = g;
        foreach (Transform c in fuelGrid) Object.Destroy(c.gameObject);
        fuelRings.Clear();
        var fuels = Fuels(g);
        for (int i = 0; i < fuels.Length; i++)
        {
            var f = fuels[i];
            // Thirteen circles fit in each row, spaced 45 apart.
            fuelRings.Add((f, Circle(fuelGrid, new Vector2(15 + i % 13 * 45, -i / 13 * 45), 42, f,
                () => { fuel = f; Refresh(); })));
        }
        // The chosen fuel is kept if this generator also burns it; otherwise it becomes the first
        // fuel, or null if there is none.
        if (!fuels.Contains(fuel)) fuel = fuels.FirstOrDefault();

        // Rows are rounded up: 14 fuels give (14 + 12) / 13 = 2 rows, so y = −30 − 90 = −120.
        float y = -30 - ((fuels.Length + 12) / 13 * 45);
        modeRow.anchoredPosition = new Vector2(0, y);
        inputRow.anchoredPosition = new Vector2(0, y - 48);
        results.anchoredPosition = new Vector2(0, y - 48 - 36);
        // The height adds the fixed gaps of the mode row, input row, results and bottom padding.
        // With cardsBottom = −364 and y = −120 it is 364 + 120 + 234 = 718.
        root.sizeDelta = new Vector2(Width, -cardsBottom - y + 48 + 36 + 120 + 30);
        Refresh();
    }

    // ---------- 计算 ----------

    private static readonly double[] amounts = { 60, 1 };

    /// <summary>结果栏全部清成横线</summary>
    private static void Clear()
    {
        foreach (var l in resultValues) l.text = "—";
    }

    // ---------- 工具 ----------

    private static Image Circle(Transform parent, Vector2 pos, float size, ItemProto item, Action onClick)
    {
        // Only circle-fg, fuel-icon and button are kept from the fuel template, and the icon's own
        // children are removed.
        var go = Object.Instantiate(fuelTpl, parent, false);
        foreach (Transform c in go.transform)
            if (c.name != "circle-fg" && c.name != "fuel-icon" && c.name != "button") Object.Destroy(c.gameObject);
        foreach (Transform c in go.transform.Find("fuel-icon")) Object.Destroy(c.gameObject);
        StripLocalizers(go);
        Place((RectTransform)go.transform, pos, new Vector2(size, size));

        var icon = go.transform.Find("fuel-icon").GetComponent<Image>();
        icon.sprite = item?.iconSprite;
        // The icon is hidden when the item or its sprite is null.
        icon.enabled = icon.sprite != null;
        // The icon takes 62% of the circle, so a 42 circle gets an icon of about 26.
        icon.rectTransform.sizeDelta = new Vector2(size * 0.62f, size * 0.62f);

        var ring = go.transform.Find("circle-fg").GetComponent<Image>();
        // Resets any rotation copied from the template ring.
        ring.transform.localEulerAngles = Vector3.zero;
        var button = go.transform.Find("button");
        var b = button.GetComponent<Button>();
        b.onClick = new Button.ButtonClickedEvent();
        b.onClick.AddListener(() => onClick());

        var ub = button.GetComponent<UIButton>();
        if (ub != null)
        {
            // The tooltip shows the item by ID, or ID 0 with an empty title when item is null.
            ub.tips.itemId = item?.ID ?? 0;
            ub.tips.itemCount = 0;
            ub.tips.itemInc = 0;
            ub.tips.type = UIButton.ItemTipType.Default;
            ub.tips.tipTitle = item?.name ?? "";
            ub.tips.tipText = "";
        }
        // Returns the ring, not the root; callers reach the root through ring.transform.parent.
        return ring;
    }

    /// <summary>克隆模板文字，左上角锚定后放到指定位置</summary>
    private static Text NewText(Text tpl, Transform parent, Vector2 pos, Vector2 size, TextAnchor align, string s)
    {
        var t = Object.Instantiate(tpl, parent, false);
        StripLocalizers(t.gameObject);
        Place(t.rectTransform, pos, size);
        t.alignment = align;
        t.text = s;
        // Raycasts are off so labels never block clicks on the buttons under them.
        t.raycastTarget = false;
        return t;
    }

    private static RectTransform NewRect(string name, Transform parent, Vector2 pos, Vector2 size)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        Place(rt, pos, size);
        return rt;
    }

    private static void Place(RectTransform rt, Vector2 pos, Vector2 size)
    {
        // Anchors and pivot at the top-left, so pos is the offset of the element's top-left corner
        // from its parent's, with y negative going down.
        rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        // Resets scale, which parenting or a template may have left at another value.
        rt.localScale = Vector3.one;
    }

    /// <summary>模板里的文字组件带着 localizer：活着就把写好的换成原文</summary>
    private static void StripLocalizers(GameObject go)
    {
        // The true argument includes inactive children. DestroyImmediate removes them before the
        // caller sets text in the same frame.
        foreach (var l in go.GetComponentsInChildren<Localizer>(true)) Object.DestroyImmediate(l);
    }
}
