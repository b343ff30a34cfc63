/*
 * Builds and runs a calculator window for fuel-burning power generators, made at runtime by
 * cloning the game's generator window and reusing its fuel slot, switch, button and labels, plus
 * the belt window's number field, as templates. Build creates the fixed shell once. RebuildCards
 * lays out one card per generator that passes the planet filters. SelectGen lays out that
 * generator's fuels and resizes the window, and Refresh recolours the selections and writes
 * results computed through Calc. All state is static: the chosen generator, fuel, proliferator,
 * mode, amounts and unit outlive hiding, while the planet snapshot is cleared on hide so the next
 * show rebuilds for the current planet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PowerPlantCalc
{
    public static partial class CalcWindow
    {
        /// <summary>
        /// Layout sizes in pixels. Cards sit in a grid of CardW by CardH cells starting at
        /// CardsTop, and ResultsHeight is added into the window-height sum. For example, five
        /// generators fill two rows, so the fuel section starts at -100 - 2 * 132 = -364.
        /// </summary>
        const float Width = 620f, Margin = 20f, CardW = 145f, CardH = 132f, CardsTop = -100f, ResultsHeight = 133f;
        /// <summary>
        /// fuelTpl, switchTpl and buttonTpl belong to the live generator window and are only
        /// cloned, never shown; win is the clone that becomes this window.
        /// </summary>
        static GameObject win, fuelTpl, switchTpl, buttonTpl;
        /// <summary>
        /// Containers. fuelSection is moved under the last card row by RebuildCards, and modeRow,
        /// inputRow and results are moved inside it by SelectGen.
        /// </summary>
        static RectTransform root, cardsRoot, fuelSection, fuelGrid, modeRow, inputRow, results;
        /// <summary>
        /// labelTpl and valueTpl are the generator window's own texts, used as templates by
        /// NewText.
        /// </summary>
        static Text labelTpl, valueTpl, fuelTitle, emptyText, amountLabel, perMinText;
        static InputField amountInput;
        // Cached UI lists, rebuilt from scratch each time Build() runs.
        static readonly List<Text> resultValues = new List<Text>();
        /// <summary>
        /// Parallel to genRings by index; Refresh colours genNames[i] from genRings[i].proto, so
        /// both must be filled in the same order.
        /// </summary>
        static readonly List<Text> genNames = new List<Text>();
        // (proto, ring) per candidate.
        static readonly List<(ItemProto proto, Image ring)> genRings = new List<(ItemProto, Image)>();
        /// <summary>
        /// Rebuilt by SelectGen for the selected generator's fuels.
        /// </summary>
        static readonly List<(ItemProto proto, Image ring)> fuelRings = new List<(ItemProto, Image)>();
        /// <summary>
        /// incRings and incLevels are parallel, and incIndex indexes both. Because missing
        /// proliferators are skipped, incIndex is a ring position, not a position in the item list.
        /// </summary>
        static readonly List<Image> incRings = new List<Image>();
        static readonly List<int> incLevels = new List<int>();
        static readonly List<UIButton> modeButtons = new List<UIButton>();
        static readonly List<UIButton> unitButtons = new List<UIButton>();
        /// <summary>
        /// Power unit exponent: one unit is 1000^unitIndex W, so the default 3 means 1,000,000,000
        /// W per unit.
        /// </summary>
        static int unitIndex = 3;
        /// <summary>
        /// One slot per mode, so switching modes brings back each mode's last value; the defaults
        /// are 60 and 1.
        /// </summary>
        static readonly double[] amounts = { 60, 1 };
        static bool powerMode;
        /// <summary>
        /// Set after the field's text is rejected, so the text is put back only once until a valid
        /// result clears the flag.
        /// </summary>
        static bool inputInvalid;

        /// <summary>
        /// Current selection; either can be null when nothing is offered.
        /// </summary>
        static ItemProto gen, fuel;
        static int incIndex;
        /// <summary>
        /// Y offset where the fuel section starts; it is negative, because positions grow downward.
        /// </summary>
        static float cardsBottom;
        static bool onlyFocus, onlyPlanet;
        // Planet the filters were last built for, and its focus state when they were.
        static PlanetData planet;
        /// <summary>
        /// FocusBits only returns 0 to 7, so -1 never matches and counts as "no snapshot".
        /// </summary>
        static int lastFocusBits = -1, lastFocusFrame = int.MinValue;
        // Items this planet can be made of.
        static HashSet<int> producible;

        static readonly Color Ink = new Color32(232, 246, 252, 255);
        static readonly Color Soft = new Color32(176, 208, 220, 255);
        static readonly Color Accent = new Color32(253, 150, 94, 255);
        static readonly Color AccentInk = new Color32(28, 14, 6, 255);
        static readonly Color Scrim = new Color32(4, 22, 30, 168);
        // Behind the results.
        static readonly Color Well = new Color32(0, 10, 16, 120);
        static readonly Color Line = new Color32(167, 233, 255, 40);
        /// <summary>
        /// The order must match the indices Style reads: 0 rest, 1 hover, 2 press, 3 text.
        /// </summary>
        static readonly Color[] Glass = { // rest, hover, press, ink
            new Color32(167, 233, 255, 56), new Color32(167, 233, 255, 92),
            new Color32(167, 233, 255, 32), Ink
        };
        static readonly Color FieldRest = new Color32(0, 10, 16, 170);
        /// <summary>
        /// Used as the field's highlight colour while it has focus.
        /// </summary>
        static readonly Color FieldFocus = new Color32(253, 150, 94, 70);

        /// <summary>
        /// Build can fail while the source windows don't exist yet, which leaves win null; hence
        /// the second check. Showing brings the window to the front and rebuilds the cards for the
        /// current planet. Hiding drops the planet snapshot so it can't go stale.
        /// </summary>
        public static void Toggle()
        {
            if (win == null)
            {
                Build();
            }
            if (win == null)
            {
                return;
            }
            win.SetActive(!win.activeSelf);
            if (!win.activeSelf)
            {
                planet = null;
                producible = null;
                lastFocusBits = -1;
                return;
            }
            // Being the last sibling draws the window above the other game windows under the same
            // parent.
            win.transform.SetAsLastSibling();
            RebuildCards();
        }

        // Hide without toggling.
        public static void Hide()
        {
            if (win != null && win.activeSelf)
            {
                win.SetActive(false);
            }
            // Runs even when already hidden, so the next show always rebuilds from a fresh planet.
            planet = null;
            producible = null;
            lastFocusBits = -1;
        }

        /// <summary>
        /// ClearLists runs after the window is destroyed so the cached lists keep no references to
        /// dead UI objects.
        /// </summary>
        public static void Dispose()
        {
            Hide();
            if (win != null)
            {
                UnityEngine.Object.Destroy(win);
                win = null;
            }
            ClearLists();
        }

        static void ClearLists()
        {
            resultValues.Clear();
            genNames.Clear();
            genRings.Clear();
            fuelRings.Clear();
            incRings.Clear();
            incLevels.Clear();
            modeButtons.Clear();
            unitButtons.Clear();
        }

        // Which fuel classes the focus system boosts on a planet.
        static int FocusBits(PlanetData p)
        {
            // Without a focus system or a planet, nothing is boosted, so the result is 0.
            if (p == null || !Planet.HasFocusSystem)
            {
                return 0;
            }
            // Bit 1 is fuel mask 1, bit 2 is mask 2, and bit 4 is the gas mask. A planet boosting
            // mask 1 and gas gives 5. RebuildCards stores this as a snapshot for FollowPlanet to
            // compare against.
            int b = 0;
            if (Planet.FocusMultiplier(p, 1) > 1) b |= 1;
            if (Planet.FocusMultiplier(p, 2) > 1) b |= 2;
            if (Planet.FocusMultiplier(p, Planet.GasFuelMask) > 1) b |= 4;
            return b;
        }

        // Rebuilds the cards when the player changes planet while a planet filter is on.
        public static void FollowPlanet()
        {
            // Returns at once unless the window is open and a filter is on, so calling it often
            // costs little.
            if (win == null || !win.activeSelf || (!onlyFocus && !onlyPlanet))
            {
                return;
            }
            // A planet change rebuilds at once. Focus changes on the same planet are only noticed
            // through the 30-frame poll below, and only while onlyFocus is on.
            if (GameMain.localPlanet != planet)
            {
                RebuildCards();
                return;
            }
            // Poll the focus state every 30 frames while "only with focus" is on.
            if (onlyFocus && Time.frameCount - lastFocusFrame >= 30)
            {
                lastFocusFrame = Time.frameCount;
                if (FocusBits(planet) != lastFocusBits)
                {
                    RebuildCards();
                }
            }
        }

        /// <summary>
        /// The fuelMask bound keeps the mask usable as an index into ItemProto.fuelNeeds, and
        /// GridIndex &gt; 0 drops items that have no slot in the item grid.
        /// </summary>
        static IEnumerable<ItemProto> Generators()
        {
            // Fuel-burning power generators that can be placed.
            return LDB.items.dataArray.Where(i =>
                i?.prefabDesc != null &&
                i.prefabDesc.isPowerGen &&
                i.prefabDesc.fuelMask > 0 &&
                i.prefabDesc.useFuelPerTick > 0 &&
                i.prefabDesc.fuelMask < ItemProto.fuelNeeds.Length &&
                i.GridIndex > 0);
        }

        // Fuels the generator accepts, filtered by the planet switches.
        static ItemProto[] Fuels(ItemProto g)
        {
            // The planet is passed only while a filter is on, otherwise null. A null result counts
            // as no fuels. The producible test only bites with onlyPlanet, because RebuildCards
            // leaves producible null otherwise. The order follows Planet.AcceptedFuels.
            return (Planet.AcceptedFuels(onlyFocus || onlyPlanet ? planet : null, g.prefabDesc.fuelMask) ?? new int[0])
                      .Where(id => producible == null || producible.Contains(id))
                      .Select(id => LDB.items.Select(id))
                      .Where(i => i != null && i.GridIndex > 0 && !IsLoreItem(i)).ToArray();
        }

        // Story items, left out of the fuel lists.
        static bool IsLoreItem(ItemProto i)
        {
            return i.Name == "创世之书" || i.Name == "虚空之书" || i.Name == "起源之书" ||
                   (i.Name?.StartsWith("开发者日志") ?? false);
        }

        static bool Visible(ItemProto g)
        {
            // With onlyFocus, the generator's fuel class must be boosted (multiplier above 1) on
            // the planet. Requiring at least one fuel means every card has a fuel to select.
            return (!onlyFocus || Planet.FocusMultiplier(planet, g.prefabDesc.fuelMask) > 1) &&
                   Fuels(g).Length > 0;
        }

        static void Build()
        {
            // Needs both the generator window, which is cloned, and the belt window's number
            // field; without either, Build returns and win stays null.
            var beltWindow = UIRoot.instance?.uiGame?.beltWindow;
            var generatorWindow = UIRoot.instance?.uiGame?.generatorWindow;
            var sample = beltWindow != null ? beltWindow.transform.Find("number-input")?.GetComponent<InputField>() : null;
            if (generatorWindow == null || sample == null)
            {
                return;
            }

            // Starts from empty lists, because a rebuild after Dispose must not keep entries for
            // destroyed objects.
            ClearLists();

            // --- Window shell: clone the generator window, strip its controls -----
            var source = generatorWindow.transform;
            // Templates are taken from the original window before cloning, so they keep all their
            // children.
            fuelTpl = source.Find("produce-2/fuel").gameObject;
            switchTpl = source.Find("boost-switch").gameObject;
            buttonTpl = source.Find("ray-receiver/switch-button-1").gameObject;
            labelTpl = source.Find("power-network-desc/desc-group/label-1").GetComponent<Text>();
            valueTpl = source.Find("power-network-desc/desc-group/value-1").GetComponent<Text>();
            win = UnityEngine.Object.Instantiate(generatorWindow.gameObject, source.parent, false);
            win.name = "Power Plant Calculator";
            // Removes the generator-window behaviour from the clone so it doesn't drive this
            // window's contents.
            UnityEngine.Object.DestroyImmediate(win.GetComponent<UIPowerGeneratorWindow>());
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // over them is allowed.
            foreach (Transform c in win.transform)
            {
                if (c.name != "panel-bg")
                {
                    UnityEngine.Object.Destroy(c.gameObject);
                }
            }
            // Close button only: shrink the button box around it.
            var btnBox = (RectTransform)win.transform.Find("panel-bg/btn-box");
            UnityEngine.Object.DestroyImmediate(btnBox.Find("menu-wnd-btn").gameObject);
            // With only the close button left, the box is narrowed to 48 and shifted so the button
            // stays in the corner.
            btnBox.sizeDelta = new Vector2(48, btnBox.sizeDelta.y);
            btnBox.anchoredPosition += new Vector2(8, 0);
            ((RectTransform)btnBox.Find("close-wnd-btn")).anchoredPosition = new Vector2(8, 0);
            StripLocalizers(win);

            // Semi-transparent scrim behind the panel.
            Backdrop(win.transform.Find("panel-bg"));

            var close = win.transform.Find("panel-bg/btn-box/close-wnd-btn").GetComponent<Button>();
            // A fresh event drops the handlers copied with the clone; the same is done for every
            // cloned button and the field.
            close.onClick = new Button.ButtonClickedEvent();
            close.onClick.AddListener(() =>
            {
                // Hides only the window; the next Toggle shows it again and rebuilds the cards.
                win.SetActive(false);
            });
            var title = win.transform.Find("panel-bg/title-text").GetComponent<Text>();
            title.text = Lang.T("title");
            title.rectTransform.sizeDelta = new Vector2(400, title.rectTransform.sizeDelta.y);

            root = (RectTransform)win.transform;
            // Placed 330 px above its anchor.
            root.anchoredPosition = new Vector2(0, 330);

            // --- Controls that stay fixed ------------------------------------------
            Switch(new Vector2(Margin, -50), Lang.T("onlyFocus"), onlyFocus, delegate (bool on)
            {
                onlyFocus = on;
                RebuildCards();
            });
            Switch(new Vector2(320, -50), Lang.T("onlyPlanet"), onlyPlanet, delegate (bool on)
            {
                onlyPlanet = on;
                RebuildCards();
            });

            var plantsHeading = NewText(valueTpl, root, new Vector2(Margin, -76), new Vector2(400, Margin),
                TextAnchor.MiddleLeft, Lang.T("plants"));
            plantsHeading.color = Ink;

            // --- Generator cards ----------------------------------------------------
            cardsRoot = NewRect("cards", root, new Vector2(0, CardsTop), new Vector2(Width, 10));
            // Shares the cards' place; RebuildCards fills it only when no card is listed.
            emptyText = NewText(labelTpl, root, new Vector2(Margin, CardsTop), new Vector2(580, 40),
                TextAnchor.UpperLeft, "");
            emptyText.horizontalOverflow = HorizontalWrapMode.Wrap;

            // --- Selected generator's fuel, rates, input and output -----------------
            fuelSection = NewRect("fuel-section", root, Vector2.zero, new Vector2(Width, 10));
            // A 1 px divider along the top of the fuel section.
            Card(fuelSection, new Vector2(Margin, 1), new Vector2(580, 1), Line);

            fuelTitle = NewText(valueTpl, fuelSection, new Vector2(Margin, -8), new Vector2(580, Margin),
                TextAnchor.MiddleLeft, "");
            fuelTitle.color = Ink;
            fuelGrid = NewRect("fuel-grid", fuelSection, new Vector2(0, -32), new Vector2(Width, 10));

            modeRow = NewRect("mode-row", fuelSection, Vector2.zero, new Vector2(Width, 44));
            modeButtons.Add(TextButton(modeRow, new Vector2(Margin, -8), new Vector2(140, 28),
                Lang.T("modeFuel"), delegate { SetMode(false); }));
            modeButtons.Add(TextButton(modeRow, new Vector2(162, -8), new Vector2(140, 28),
                Lang.T("modePower"), delegate { SetMode(true); }));

            NewText(labelTpl, modeRow, new Vector2(326, -12), new Vector2(96, Margin),
                TextAnchor.MiddleRight, Lang.T("proliferator"));
            // No proliferator, then the three proliferator items.
            int[] incIds = { 0, 1141, 1142, 1143 };
            for (int i = 0; i < incIds.Length; i++)
            {
                var p = LDB.items.Select(incIds[i]);
                // Entry 0 is always kept, with a null item, which gives an empty ring. Others are
                // skipped when the item is missing or has no grid slot.
                if (i > 0 && (p == null || p.GridIndex <= 0))
                {
                    continue;
                }
                // The ring position is captured for the click handler, while incLevels takes
                // Calc.IncLevels[i] by item index. If the second item were skipped, ring 2 would
                // carry IncLevels[3].
                var idx = incRings.Count;
                var ring = Circle(modeRow, new Vector2(430 + idx * 44, -3), 38, p, delegate
                {
                    incIndex = idx;
                    Refresh();
                });
                if (i == 0)
                {
                    // Set after Circle, which fills the tooltip title with the item name, here
                    // empty.
                    ring.transform.parent.Find("button").GetComponent<UIButton>().tips.tipTitle =
                        Lang.T("noProliferator");
                }
                incRings.Add(ring);
                incLevels.Add(Calc.IncLevels[i]);
            }

            inputRow = NewRect("input-row", fuelSection, Vector2.zero, new Vector2(Width, 30));
            amountLabel = NewText(labelTpl, inputRow, new Vector2(Margin, -4), new Vector2(70, 28),
                TextAnchor.MiddleLeft, "");
            // A clone of the belt window's number field, keeping the game's input look.
            amountInput = UnityEngine.Object.Instantiate(sample, inputRow, false);
            StripLocalizers(amountInput.gameObject);
            var inputRect = (RectTransform)amountInput.transform;
            Place(inputRect, new Vector2(90, -4), new Vector2(96, 28));
            StyleField(amountInput);
            amountInput.onValueChanged = new InputField.OnChangeEvent();
            amountInput.onEndEdit = new InputField.EndEditEvent();
            amountInput.contentType = InputField.ContentType.DecimalNumber;
            // Caps the input at 10 characters.
            amountInput.characterLimit = 10;
            amountInput.onValueChanged.AddListener(s =>
            {
                // Each edit is parsed. Any negative value, including Parse's -1 for text that is
                // no number, is rejected; otherwise it becomes the current mode's amount and the
                // results are recomputed.
                var v = Parse(s);
                if (v < 0)
                {
                    // Reject a second ".": step back to the accepted value, once.
                    if (!inputInvalid)
                    {
                        // "0.########" prints up to eight decimals with no trailing zeros: 60
                        // becomes "60", 2.5 becomes "2.5".
                        amountInput.SetTextWithoutNotify(amounts[powerMode ? 1 : 0].ToString("0.########"));
                    }
                    inputInvalid = true;
                    ResultsInvalid();
                    return;
                }
                amounts[powerMode ? 1 : 0] = v;
                Refresh();
            });
            // Sits at x = 194, where the unit buttons sit too; Refresh shows one or the other by
            // mode.
            perMinText = NewText(labelTpl, inputRow, new Vector2(194, -4), new Vector2(60, 28),
                TextAnchor.MiddleLeft, Lang.T("perMin"));
            for (int i = 0; i < Calc.Units.Length; i++)
            {
                var idx = i;
                // Unit buttons are 44 px apart from x = 194 and are shown only in power mode.
                unitButtons.Add(TextButton(inputRow, new Vector2(194 + i * 44, -4), new Vector2(42, 28),
                    Calc.Units[i], delegate
                    {
                        unitIndex = idx;
                        Refresh();
                    }));
            }

            results = NewRect("results", fuelSection, Vector2.zero, new Vector2(Width, ResultsHeight));
            // Rows are 24 px apart; the rows from "plantsNeeded" on sit below a divider.
            var rowLabels = new[] { "usePerPlant", "powerPerPlant", "plantsNeeded", "totalFuel", "totalPower" };
            // The dark well reaches 8 px above the first row and covers the whole results block.
            Card(results, new Vector2(12, 8), new Vector2(596, ResultsHeight + 8), Well);
            // The divider at -50 falls between row 1 (y -24) and row 2 (y -57).
            Card(results, new Vector2(Margin, -50), new Vector2(580, 1), Line);
            for (int i = 0; i < rowLabels.Length; i++)
            {
                // Row y values come out as 0, -24, -57, -81 and -105, the 9 px gap making room for
                // the divider.
                var rowY = -i * 24f - (i >= 2 ? 9 : 0);
                NewText(labelTpl, results, new Vector2(Margin, rowY), new Vector2(330, Margin),
                    TextAnchor.MiddleLeft, Lang.T(rowLabels[i]));
                var v = NewText(valueTpl, results, new Vector2(330, rowY), new Vector2(270, Margin),
                    TextAnchor.MiddleRight, "");
                // Long figures shrink to fit.
                v.resizeTextForBestFit = true;
                v.resizeTextMinSize = 10;
                v.resizeTextMaxSize = i == 2 ? 16 : 14;
                resultValues.Add(v);
                if (i >= 2)
                {
                    v.color = Ink;
                }
            }
            // The plant count is set larger than the other rows.
            resultValues[2].fontSize = 16;

            // Build always ends in fuel mode. SetMode writes the field text and runs Refresh,
            // which shows dashes while no generator is chosen.
            SetMode(false);
        }

        // A switch cloned from the generator window, with its caption beside it.
        static void Switch(Vector2 pos, string label, bool on, Action<bool> onToggle)
        {
            // The template's own caption is destroyed, and a separate text is placed 46 px to the
            // right.
            var go = UnityEngine.Object.Instantiate(switchTpl, root, false);
            var caption = go.transform.Find("label");
            if (caption != null)
            {
                UnityEngine.Object.Destroy(caption.gameObject);
            }
            // Activated explicitly, so the clone shows regardless of the template's active state.
            go.SetActive(true);
            var rt = (RectTransform)go.transform;
            Place(rt, pos, rt.sizeDelta);
            var sw = go.GetComponent<UISwitch>();
            sw.barImg.material = null;
            sw.offBarColor = Glass[0];
            sw.onBarColor = Accent;
            // The thumb keeps the same ink in every state.
            sw.thumbRectTrans.sizeDelta = new Vector2(12, 12);
            sw.thumbImg.color = Ink;
            // Transitions that target the thumb get the same colour and size 1, so hovering or
            // pressing leaves the thumb unchanged.
            foreach (var tr in sw.uiButton.transitions)
            {
                if (tr.target == sw.thumbImg)
                {
                    tr.normalColor = tr.mouseoverColor = tr.pressedColor = tr.disabledColor = Ink;
                    tr.mouseoverSize = tr.pressedSize = 1;
                }
            }
            // Shows the filter's current state without firing; the handler is attached only after
            // this.
            sw.SetToggleNoEvent(on);
            sw.onToggle += onToggle;
            NewText(labelTpl, root, pos + new Vector2(46, 2), new Vector2(250, Margin),
                TextAnchor.MiddleLeft, label);
        }

        // A clone of the generator window's text button, styled in the glass palette.
        static UIButton TextButton(Transform parent, Vector2 pos, Vector2 size, string label, Action onClick)
        {
            // The tooltips are emptied so the template's texts don't show on hover.
            var go = UnityEngine.Object.Instantiate(buttonTpl, parent, false);
            StripLocalizers(go);
            var rt = (RectTransform)go.transform;
            Place(rt, pos, size);
            go.GetComponentInChildren<Text>().text = label;
            var button = go.GetComponent<Button>();
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => onClick());
            var b = go.GetComponent<UIButton>();
            b.tips.tipTitle = "";
            b.tips.tipText = "";
            Style(go, Glass, 14);
            return b;
        }

        // Paints a button and its label from a palette: rest, hover, press, ink.
        static void Style(GameObject go, Color[] palette, int fontSize)
        {
            var text = go.GetComponentInChildren<Text>();
            // Text targets always use the palette's text colour, and image targets use rest, hover
            // and press. A highlighted button shows Accent behind AccentInk text; Refresh uses
            // this to mark the active mode and unit.
            foreach (var tr in go.GetComponent<UIButton>().transitions)
            {
                if (tr.target == null)
                {
                    continue;
                }
                bool isText = tr.target is Text;
                tr.normalColor = tr.disabledColor = isText ? palette[3] : palette[0];
                tr.mouseoverColor = isText ? palette[3] : palette[1];
                tr.pressedColor = isText ? palette[3] : palette[2];
                tr.highlightColorOverride = isText ? AccentInk : Accent;
                tr.alphaOnly = false;
                tr.mouseoverSize = tr.pressedSize = tr.highlightSizeMultiplier = 1;
            }
            go.GetComponent<UIButton>().highlighted = false;
            // Turning off Unity's own Selectable tint leaves UIButton's transitions as the only
            // colour changes.
            go.GetComponent<Button>().transition = Selectable.Transition.None;
            var image = go.GetComponent<Image>();
            image.material = null;
            image.color = palette[0];
            text.color = palette[3];
            text.fontSize = fontSize;
            text.alignment = TextAnchor.MiddleCenter;
            // The label is stretched over the whole button and centred.
            var trt = text.rectTransform;
            trt.anchorMin = Vector2.zero;
            trt.anchorMax = Vector2.one;
            trt.pivot = new Vector2(0.5f, 0.5f);
            trt.anchoredPosition = trt.sizeDelta = Vector2.zero;
        }

        // The input field in the glass palette, with an accent wash when focused.
        static void StyleField(InputField input)
        {
            var img = input.GetComponent<Image>();
            img.material = null;
            img.color = FieldRest;
            var btn = input.GetComponent<UIButton>();
            if (btn != null)
            {
                foreach (var tr in btn.transitions)
                {
                    if (tr.target == null)
                    {
                        continue;
                    }
                    // The background goes from FieldRest to Glass[2] on hover or press and to
                    // FieldFocus when highlighted, while other targets stay Ink.
                    bool isImage = tr.target == img;
                    tr.normalColor = tr.disabledColor = isImage ? FieldRest : Ink;
                    tr.mouseoverColor = tr.pressedColor = isImage ? Glass[2] : Ink;
                    tr.highlightColorOverride = isImage ? FieldFocus : Ink;
                    tr.alphaOnly = false;
                    tr.mouseoverSize = tr.pressedSize = tr.highlightSizeMultiplier = 1;
                }
            }
            input.textComponent.material = null;
            input.textComponent.color = Ink;
            input.textComponent.fontSize = 16;
            // Selected text is shown in the accent colour at 40% alpha.
            input.selectionColor = new Color(Accent.r, Accent.g, Accent.b, 0.4f);
        }

        // One card per generator that passes the current filters.
        static void RebuildCards()
        {
            // Snapshots the planet, its focus bits and the frame, which FollowPlanet compares
            // against. producible is computed only when the planet filter is on.
            planet = GameMain.localPlanet;
            lastFocusBits = FocusBits(planet);
            lastFocusFrame = Time.frameCount;
            producible = onlyPlanet && planet != null ? Planet.Producible(planet) : null;
            // Old cards are destroyed at the end of the frame, but the lists are cleared now so
            // Refresh never touches them.
            foreach (Transform c in cardsRoot)
            {
                UnityEngine.Object.Destroy(c.gameObject);
            }
            genRings.Clear();
            genNames.Clear();
            // With a filter on but no local planet, nothing can be judged, so no cards are listed.
            bool noPlanet = (onlyFocus || onlyPlanet) && planet == null;
            var list = noPlanet ? new ItemProto[0] : Generators().Where(Visible).ToArray();
            const int perRow = 4;
            for (int i = 0; i < list.Length; i++)
            {
                // Card i goes to column i % 4 and row i / 4: i = 5 lands at x = 20 + 145 = 165, y
                // = -132.
                BuildCard(list[i], new Vector2(Margin + i % perRow * CardW, -i / perRow * CardH));
            }
            // Uses ceil(n / 4) rows, or 44 px for the empty text when nothing is listed: 5 cards
            // give -100 - 2 * 132 = -364.
            cardsBottom = CardsTop - (list.Length > 0 ? (list.Length + perRow - 1) / perRow * CardH : 44f);
            // The empty-list message is picked in this order: no planet, then no focus system,
            // then which filters removed everything.
            emptyText.text = list.Length > 0 ? "" :
                noPlanet ? Lang.T("noPlanet") :
                onlyFocus && !Planet.HasFocusSystem ? Lang.T("noGenesis") :
                onlyFocus ? Lang.T(onlyPlanet ? "noFocusOrMake" : "noFocus") : Lang.T("noMake");
            fuelSection.anchoredPosition = new Vector2(0, cardsBottom);
            // A generator no longer offered is dropped.
            if (!list.Contains(gen))
            {
                // With an empty list, gen becomes null and the fuel section is hidden.
                gen = list.FirstOrDefault();
            }
            fuelSection.gameObject.SetActive(gen != null);
            if (gen != null)
            {
                SelectGen(gen);
            }
            else
            {
                // Without a fuel section, the window ends 20 px under the cards, e.g. 144 + 20 =
                // 164 px tall for the empty case.
                root.sizeDelta = new Vector2(Width, -cardsBottom + Margin);
            }
        }

        // A ring with the generator's icon, its name and its fuel icons.
        static void BuildCard(ItemProto g, Vector2 pos)
        {
            var card = NewRect("card-" + g.ID, cardsRoot, pos, new Vector2(CardW, CardH));
            // A 52 px ring at x = 46.5 is centred in the 145 px card: (145 - 52) / 2.
            genRings.Add((g, Circle(card, new Vector2(46.5f, 0), 52, g, delegate { SelectGen(g); })));
            var txt = NewText(labelTpl, card, new Vector2(0, -54), new Vector2(CardW, 34),
                TextAnchor.UpperCenter, g.name);
            txt.horizontalOverflow = HorizontalWrapMode.Wrap;
            genNames.Add(txt);
            var fuels = Fuels(g);
            const int perRow = 7;
            // Up to 14 fuel icons fit. Beyond that, 13 are drawn and the fourteenth slot holds
            // "+N": 20 fuels give 13 icons and "+7".
            int show = fuels.Length > 14 ? 13 : fuels.Length;
            int slots = show + (show < fuels.Length ? 1 : 0);
            // Rows of seven slots, 20 px apart, each row centred on its own count. With 10 slots,
            // row 0 starts at (145 - 140 + 2) / 2 = 3.5, and row 1, holding three slots, starts at
            // (145 - 60 + 2) / 2 = 43.5 with y = -110.
            Vector2 SlotPos(int i) =>
                new Vector2((CardW - Math.Min(perRow, slots - i / perRow * perRow) * Margin + 2) / 2 + i % perRow * Margin,
                    -90 - i / perRow * Margin);
            for (int i = 0; i < show; i++)
            {
                var fuelIcon = new GameObject("fuel-" + fuels[i].ID,
                    typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                fuelIcon.transform.SetParent(card, false);
                fuelIcon.sprite = fuels[i].iconSprite;
                fuelIcon.raycastTarget = false;
                fuelIcon.color = new Color(1, 1, 1, 0.72f);
                Place(fuelIcon.rectTransform, SlotPos(i), new Vector2(18, 18));
            }
            if (show < fuels.Length)
            {
                var more = NewText(labelTpl, card, SlotPos(show), new Vector2(30, 18),
                    TextAnchor.MiddleLeft, "+" + (fuels.Length - show));
                more.fontSize = 12;
            }
        }

        static void SelectGen(ItemProto g)
        {
            // Rebuilds the fuel rings in rows of 13, 45 px apart. The chosen fuel is kept only if
            // this generator still accepts it, otherwise the first fuel is chosen.
            gen = g;
            foreach (Transform c in fuelGrid)
            {
                UnityEngine.Object.Destroy(c.gameObject);
            }
            fuelRings.Clear();
            var fuels = Fuels(g);
            // Thirteen fuels per row.
            const int perRow = 13;
            for (int i = 0; i < fuels.Length; i++)
            {
                var f = fuels[i];
                fuelRings.Add((f, Circle(fuelGrid, new Vector2(Margin + i % perRow * 45, -i / perRow * 45), 40, f,
                    delegate
                {
                    fuel = f;
                    Refresh();
                })));
            }
            if (!fuels.Contains(fuel))
            {
                fuel = fuels.FirstOrDefault();
            }
            // The window is as tall as its contents.
            float top = -38 - ((fuels.Length + perRow - 1) / perRow) * 45;
            modeRow.anchoredPosition = new Vector2(0, top);
            inputRow.anchoredPosition = new Vector2(0, top - 46);
            results.anchoredPosition = new Vector2(0, top - 94);
            // The window height adds the cards, the fuel rows, the 94 px of mode and input rows,
            // the results and a bottom margin.
            root.sizeDelta = new Vector2(Width, -cardsBottom + (-top) + 94 + ResultsHeight + Margin);
            Refresh();
        }

        static void Clear()
        {
            foreach (var r in resultValues)
            {
                // Shows a dash in every result row when there is nothing valid to show.
                r.text = "—";
            }
        }

        /// <summary>单次计算的输入：这台机器的参数 + 专注倍率</summary>
        struct MachineInput
        {
            /// <summary>
            /// pd is the selected generator's prefab description, and focus is its planet focus
            /// multiplier.
            /// </summary>
            public PrefabDesc pd;
            public double focus;
        }

        /// <summary>
        /// Refresh calls this only after checking that fuel is not null. incIndex selects the
        /// proliferator level, and rate is fuel items per minute.
        /// </summary>
        static Result Compute(double rate, ref MachineInput input)
        {
            return Calc.Run(input.pd.genEnergyPerTick, input.pd.useFuelPerTick, input.pd.fuelMask,
                fuel.ID, fuel.HeatValue, fuel.Productive, incLevels[incIndex], rate, input.focus);
        }

        // Fuel mode shows amounts[0] in fuel per minute, power mode amounts[1] in the chosen unit.
        static void SetMode(bool power)
        {
            // Writes the mode's stored amount without firing onValueChanged and clears the
            // rejection flag.
            powerMode = power;
            amountInput.SetTextWithoutNotify(amounts[powerMode ? 1 : 0].ToString("0.########"));
            inputInvalid = false;
            Refresh();
        }

        // The amount the field's text means: an empty field is 0, and text that is no number gives
        // -1.
        static double Parse(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }
            // Invariant culture makes "." the decimal point in every locale: "2.5" parses to 2.5,
            // and "2.5.1" gives -1.
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : -1;
        }

        static void ResultsInvalid()
        {
            Clear();
        }

        // Shows the current choices and their results.
        static void Refresh()
        {
            // The template ring's colour marks unselected rings, and Accent marks the chosen ones.
            var ringColor = fuelTpl.transform.Find("circle-fg").GetComponent<Image>().color;
            for (int i = 0; i < genRings.Count; i++)
            {
                genRings[i].ring.color = genRings[i].proto == gen ? Accent : ringColor;
                genNames[i].color = genRings[i].proto == gen ? Ink : Soft;
            }
            foreach (var (proto, ring) in fuelRings)
            {
                ring.color = proto == fuel ? Accent : ringColor;
            }
            for (int i = 0; i < incRings.Count; i++)
            {
                incRings[i].color = i == incIndex ? Accent : ringColor;
            }
            modeButtons[0].highlighted = !powerMode;
            modeButtons[1].highlighted = powerMode;
            amountLabel.text = Lang.T(powerMode ? "power" : "amount");
            // "/ min" and the unit buttons share one place.
            perMinText.gameObject.SetActive(!powerMode);
            for (int i = 0; i < unitButtons.Count; i++)
            {
                unitButtons[i].gameObject.SetActive(powerMode);
                unitButtons[i].highlighted = powerMode && i == unitIndex;
            }
            if (gen == null || fuel == null)
            {
                Clear();
                return;
            }

            // A focus value above 1 adds a note to the title with the boost in percent: 1.25 shows
            // 25.
            var input = new MachineInput { pd = gen.prefabDesc, focus = Planet.FocusMultiplier(planet, gen.prefabDesc.fuelMask) };
            fuelTitle.text = string.Format(Lang.T("fuelOf"), gen.name, fuel.name) +
                (input.focus > 1 ? string.Format(Lang.T("focusIncluded"), Math.Round((input.focus - 1) * 100)) : "");
            // In power mode the amount is a power in the chosen unit, 1000^unitIndex W each.
            var rate = powerMode
                ? Calc.RateForPower(Compute(1, ref input), amounts[1] * Math.Pow(1000, unitIndex))
                : amounts[0];
            var r = Compute(rate, ref input);
            // Written as a negation so that a NaN power also falls through to the dashes.
            if (!(r.MachinePower > 0))
            {
                Clear();
                return;
            }
            resultValues[0].text = Calc.Rate(r.PerMachine) + " " + Lang.T("perMin");
            resultValues[1].text = Calc.Power(r.MachinePower);
            resultValues[2].text = Calc.WholePlants(r.Machines).ToString(CultureInfo.InvariantCulture);
            resultValues[3].text = Calc.Rate(rate) + " " + Lang.T("perMin");
            resultValues[4].text = Calc.Power(r.TotalPower);
            // The next rejected text puts the field back again.
            inputInvalid = false;
        }

        // An item icon in a ring cloned from the generator window's fuel slot.
        static Image Circle(Transform parent, Vector2 pos, float size, ItemProto item, Action onClick)
        {
            // The clone keeps only the ring, the icon and the button; the icon's own children are
            // removed.
            var go = UnityEngine.Object.Instantiate(fuelTpl, parent, false);
            foreach (Transform c in go.transform)
            {
                if (c.name != "circle-fg" && c.name != "fuel-icon" && c.name != "button")
                {
                    UnityEngine.Object.Destroy(c.gameObject);
                }
            }
            foreach (Transform c in go.transform.Find("fuel-icon"))
            {
                UnityEngine.Object.Destroy(c.gameObject);
            }
            StripLocalizers(go);
            var rt = (RectTransform)go.transform;
            Place(rt, pos, new Vector2(size, size));
            var icon = go.transform.Find("fuel-icon").GetComponent<Image>();
            icon.sprite = item?.iconSprite;
            // Disabled for a null item, as in the "no proliferator" ring, so no empty sprite is
            // drawn.
            icon.enabled = icon.sprite != null;
            // The icon takes 62% of the ring: 24.8 px for a 40 px ring.
            icon.rectTransform.sizeDelta = new Vector2(size * 0.62f, size * 0.62f);
            var ring = go.transform.Find("circle-fg").GetComponent<Image>();
            // Rotation is reset so the ring sits upright whatever the template's rotation.
            ring.transform.localEulerAngles = Vector3.zero;
            var buttonChild = go.transform.Find("button");
            var button = buttonChild.GetComponent<Button>();
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => onClick());
            var b = buttonChild.GetComponent<UIButton>();
            if (b != null)
            {
                // The tooltip shows the item by ID and name, with count and proliferator level
                // zero.
                b.tips.itemId = item?.ID ?? 0;
                b.tips.itemCount = 0;
                b.tips.itemInc = 0;
                b.tips.type = UIButton.ItemTipType.Other;
                b.tips.tipTitle = item?.name ?? "";
                b.tips.tipText = "";
            }
            // The ring is returned so Refresh can recolour it to mark the selection.
            return ring;
        }

        // A non-blocking backdrop behind the window: the panel's own sprite tinted
        // with the scrim colour.
        static void Backdrop(Transform panel)
        {
            var src = panel.GetComponent<Image>();
            var scrim = new GameObject("scrim", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            scrim.transform.SetParent(panel, false);
            // As the panel's first child, it draws behind the panel's other children.
            scrim.transform.SetAsFirstSibling();
            scrim.rectTransform.anchorMin = Vector2.zero;
            scrim.rectTransform.anchorMax = Vector2.one;
            scrim.rectTransform.anchoredPosition = scrim.rectTransform.sizeDelta = Vector2.zero;
            scrim.sprite = src.sprite;
            scrim.type = src.type;
            scrim.color = Scrim;
            // Clicks pass through the scrim.
            scrim.raycastTarget = false;
        }

        // A plain tinted rectangle; raycastTarget off so clicks pass through.
        static Image Card(Transform parent, Vector2 pos, Vector2 size, Color color)
        {
            var go = new GameObject("card", typeof(RectTransform), typeof(Image));
            var image = go.GetComponent<Image>();
            image.transform.SetParent(parent, false);
            Place(image.rectTransform, pos, size);
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        static Text NewText(Text tpl, Transform parent, Vector2 pos, Vector2 size, TextAnchor align, string s)
        {
            var text = UnityEngine.Object.Instantiate(tpl, parent, false);
            StripLocalizers(text.gameObject);
            Place(text.rectTransform, pos, size);
            text.alignment = align;
            text.text = s;
            text.material = null;
            // Soft is the default text colour; callers override it with Ink where a text should
            // stand out.
            text.color = Soft;
            // Text does not catch clicks.
            text.raycastTarget = false;
            return text;
        }

        static RectTransform NewRect(string name, Transform parent, Vector2 pos, Vector2 size)
        {
            var rt = new GameObject(name, typeof(RectTransform)).transform as RectTransform;
            rt.SetParent(parent, false);
            Place(rt, pos, size);
            return rt;
        }

        // Top-left pivot and anchors.
        static void Place(RectTransform rt, Vector2 pos, Vector2 size)
        {
            // Top-left anchors and pivot make every position an offset from the parent's top-left
            // corner, which is why y values here are 0 or negative.
            rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0, 1);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            rt.localScale = Vector3.one;
        }

        // The cloned controls' localizers would overwrite the texts set here.
        static void StripLocalizers(GameObject go)
        {
            // Localizers on inactive children are included too.
            foreach (var localizer in go.GetComponentsInChildren<Localizer>(true))
            {
                UnityEngine.Object.DestroyImmediate(localizer);
            }
        }
    }
}
