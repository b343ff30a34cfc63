/*
 * Binds the hotkey and language settings. Every frame it hides the calculator outside running,
 * unpaused play, toggles it on the hotkey while VFInput.inputing is false, and then calls
 * FollowPlanet.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace PowerPlantCalc;

[BepInPlugin("bug.dsp.powerplantcalc", "PowerPlantCalc", "1.2.6")]
public class Plugin : BaseUnityPlugin
{
    static ConfigEntry<KeyboardShortcut> hotkey;
    public static ConfigEntry<Language> language;

    void Awake()
    {
        hotkey = Config.Bind("General", "OpenWindow",
            new KeyboardShortcut(KeyCode.X, KeyCode.LeftAlt),
            "Opens/closes the power plant calculator.");
        language = Config.Bind("General", "Language", Language.English,
            "Window language: English, Chinese or Turkish (applies after restarting the game).");
    }

    void OnDestroy() => CalcWindow.Dispose();

    void Update()
    {
        var gameUI = UIRoot.instance?.uiGame;
        // Hide runs on every frame in these states, so the window closes if play stops while it is
        // open.
        if (DSPGame.IsMenuDemo || !GameMain.isRunning || gameUI?.generatorWindow == null) { CalcWindow.Hide(); return; }
        if (GameMain.isPaused || !gameUI.active) { CalcWindow.Hide(); return; }
        if (!VFInput.inputing && hotkey.Value.IsDown()) CalcWindow.Toggle();
        CalcWindow.FollowPlanet();
    }
}
