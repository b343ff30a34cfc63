/*
 * Binds the hotkey and language settings on load. Each frame while a game is running, its
 * generator window exists and no text is being typed, it toggles the calculator window when the
 * hotkey is pressed.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace PowerPlantCalc;

[BepInPlugin("bug.dsp.powerplantcalc", "PowerPlantCalc", "1.0.2")]
public class Plugin : BaseUnityPlugin
{
    private static ConfigEntry<KeyboardShortcut> hotkey;
    public static ConfigEntry<Language> language;

    private void Awake()
    {
        hotkey = Config.Bind("General", "OpenWindow", new KeyboardShortcut(KeyCode.X, KeyCode.LeftAlt),
            "Opens/closes the power plant calculator.");
        language = Config.Bind("General", "Language", Language.English,
            "Window language: English, Chinese or Turkish (applies after restarting the game).");
    }

    private void Update()
    {
        if (DSPGame.IsMenuDemo || !GameMain.isRunning || UIRoot.instance?.uiGame?.generatorWindow == null)
        {
            return;
        }
        // The check is skipped while typing so that the shortcut does not fire inside text input.
        if (VFInput.inputing)
        {
            return;
        }
        if (hotkey.Value.IsDown())
        {
            CalcWindow.Toggle();
        }
    }
}
