// The example host: it plays the game's and BepInEx's part for the plugin on the stand-ins in
// stubs/. It starts the stand-in game, loads the plugin as BepInEx does, then reads one command a
// line from standard input and runs one engine frame after each (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ProjectGenesis.Patches;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PowerPlantCalc.Example;

public static class Host
{
    /// <summary>
    /// The host runs in GenesisBook mode when "--genesis" appears anywhere among the arguments.
    /// </summary>
    public static void Main(string[] args) => Run(Console.In, Console.Out, args.Contains("--genesis"));

    public static void Run(TextReader input, TextWriter output, bool genesis)
    {
        StandInGame.Start();
        // Planet.cs looks for GenesisBook among the loaded assemblies.
        if (genesis) Assembly.Load("GenesisBook");
        var plugin = new GameObject("PowerPlantCalc");
        plugin.AddComponent<Plugin>();
        string line;
        // The loop ends at the end of input or at a line that is just "quit". Lines are trimmed
        // first, so " quit " also stops it.
        while ((line = input.ReadLine()) != null && line.Trim() != "quit")
        {
            // Splitting into at most two parts keeps everything after the command word as one
            // argument, so "type 12 MW" gives the argument "12 MW". An empty line gives the
            // command "" and so reaches the unknown-command error.
            var words = line.Trim().Split(' ', 2);
            var arg = words.Length > 1 ? words[1].Trim() : "";
            // Only the "frames" command changes this. "frames 5" runs five frames after the line,
            // while "frames 0" or a negative count runs none.
            int frames = 1;
            try
            {
                switch (words[0])
                {
                    case "press":
                        // "press X+LeftAlt" gives X and LeftAlt. A name that is not a KeyCode
                        // makes Enum.Parse throw ArgumentException, which the catch below reports
                        // as an error line.
                        var keys = arg.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim())).ToArray();
                        Input.held.UnionWith(keys);
                        Input.down.UnionWith(keys);
                        break;
                    case "click":
                        var open = Window();
                        // With the window closed, or with no clickable control of that label,
                        // control is the default tuple, whose click is null, and this leads to the
                        // error line.
                        var control = open == null ? default : Controls(open).FirstOrDefault(c => c.label == arg && c.click != null);
                        if (control.click == null) output.WriteLine($"error: nothing to click is labelled '{arg}'");
                        else control.click();
                        break;
                    case "type":
                        var field = Window()?.gameObject.GetComponentInChildren<InputField>();
                        if (field == null) output.WriteLine("error: the window is closed");
                        else field.text = arg;
                        break;
                    case "planet":
                        int id = int.Parse(arg);
                        GameMain.localPlanet = id == 0 ? null : StandInGame.Planets.First(p => p.id == id);
                        break;
                    // The guarded case must come before the plain "focus" case, so that the plain
                    // case only handles runs without GenesisBook. "focus 3" with one number throws
                    // IndexOutOfRangeException on ids[1].
                    case "focus" when genesis:
                        var ids = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                        SetFocus(ids[0], ids[1]);
                        break;
                    case "focus":
                        output.WriteLine("error: focus needs GenesisBook (start with --genesis)");
                        break;
                    case "pause":
                    case "resume":
                        GameMain.isPaused = words[0] == "pause";
                        break;
                    case "menu":
                        DSPGame.IsMenuDemo = true;
                        break;
                    case "ui":
                        UIRoot.instance.uiGame.active = OnOff(arg);
                        break;
                    case "inputing":
                        VFInput.inputing = OnOff(arg);
                        break;
                    case "frames":
                        frames = int.Parse(arg);
                        break;
                    case "show":
                        var window = Window();
                        // The blank line after each show marks where one show's output ends and
                        // the next begins.
                        foreach (var text in window == null ? new[] { "window closed" } : Controls(window).Where(c => c.line != null).Select(c => c.line))
                            output.WriteLine(text);
                        output.WriteLine();
                        break;
                    default:
                        output.WriteLine($"error: unknown command '{line.Trim()}'");
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException || e is IndexOutOfRangeException)
            {
                output.WriteLine($"error: {e.Message}");
            }
            // Frames run even after an error, so each input line still advances the engine.
            for (int i = 0; i < frames; i++) Engine.Frame();
            // Keys are cleared only after all of this command's frames. A press followed by
            // "frames N" is not possible, because frames is a separate command, so a press lasts
            // exactly one frame.
            Input.held.Clear();
            Input.down.Clear();
        }
        // Destroy only queues the object, and the extra frame carries it out, so the plugin's
        // OnDestroy runs before the host returns.
        Object.Destroy(plugin);
        Engine.Frame();
    }

    /// <summary>
    /// Any word other than "on" or "off" throws FormatException, which the command loop reports.
    /// </summary>
    static bool OnOff(string arg) => arg == "on" || (arg == "off" ? false : throw new FormatException($"'{arg}' is neither on nor off"));

    // Kept apart, so that GenesisBook is loaded only with --genesis.
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void SetFocus(int planetId, int itemId) => PlanetFocusPatches.Focus[planetId] = itemId;

    // The calculator window when it is open: the clone of the generator window beside it.
    static Transform Window()
    {
        // The window is looked up by name among the generator window's siblings. An inactive clone
        // counts as closed.
        var window = UIRoot.instance.uiGame.generatorWindow.transform.parent.Find("Power Plant Calculator");
        return window != null && window.gameObject.activeInHierarchy ? window : null;
    }

    /// <summary>
    /// The window's visible texts and controls in order, each with the line that show prints and
    /// the label that click takes: a text button by its text, a ring by its tooltip title, a switch
    /// by the caption beside it, and the close button as "close".
    /// </summary>
    static List<(string line, string label, Action click)> Controls(Transform window)
    {
        var list = new List<(string line, string label, Action click)>();
        // Holds the last switch seen until the next non-empty text, which becomes that switch's
        // caption.
        UISwitch toggle = null;
        void Walk(Transform t)
        {
            var go = t.gameObject;
            // An inactive object is skipped together with everything below it.
            if (!go.activeSelf) return;
            var button = go.GetComponent<Button>();
            var text = go.GetComponent<Text>();
            if (go.GetComponent<UISwitch>() is UISwitch found)
            {
                toggle = found;
                // A switch's own children are not walked, so its caption has to come from a later
                // text.
                return;
            }
            if (go.name == "close-wnd-btn")
            {
                // A null line keeps the close button out of show, while click "close" still finds
                // it.
                list.Add((null, "close", button.onClick.Invoke));
                return;
            }
            if (button != null)
            {
                var tip = go.GetComponent<UIButton>();
                // A button whose subtree has a text is labelled and shown by that text, with "*"
                // in front when highlighted. Otherwise it uses its tooltip title, shown in
                // parentheses. The button's children are not walked either way.
                var caption = go.GetComponentInChildren<Text>()?.text;
                list.Add(caption == null
                    ? ($"({tip.tips.tipTitle})", tip.tips.tipTitle, button.onClick.Invoke)
                    : ((tip.highlighted ? "*" : "") + caption, caption, button.onClick.Invoke));
                return;
            }
            // Empty texts are skipped and leave any pending switch for the next text.
            if (text != null && text.text != "")
            {
                var switched = toggle;
                list.Add(switched == null
                    ? (text.text, text.text, null)
                    : ((switched.isOn ? "[x] " : "[ ] ") + text.text, text.text, switched.Click));
                // Cleared so that one switch captions a single text only.
                toggle = null;
            }
            // Children are visited after the node itself, depth first in sibling order, which is
            // the order show prints.
            foreach (Transform child in t) Walk(child);
        }
        Walk(window);
        return list;
    }
}
