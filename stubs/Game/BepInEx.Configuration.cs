// Stand-in for BepInEx's configuration (BepInEx.Configuration): settings read from a plugin's .cfg
// file, and keyboard shortcuts. Written from the plugin's calls; it is not BepInEx's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration;

public class ConfigFile
{
    // "[Section]" → key → the value as written.
    readonly Dictionary<string, Dictionary<string, string>> sections = new();

    /// <summary>Reads `Key = Value` lines under `[Section]` headers; `#` starts a comment.</summary>
    public ConfigFile(string path)
    {
        if (!File.Exists(path)) return;
        var section = sections[""] = new Dictionary<string, string>();
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Split('#')[0].Trim();
            int eq = line.IndexOf('=');
            if (line.StartsWith('[') && line.EndsWith(']')) section = sections[line[1..^1].Trim()] = new Dictionary<string, string>();
            else if (eq > 0) section[line[..eq].Trim()] = line[(eq + 1)..].Trim();
        }
    }

    /// <summary>The value that the file holds for the key under [section], else the default.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var entry = new ConfigEntry<T> { Value = defaultValue };
        if (sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var text))
            entry.Value = (T)(typeof(T) == typeof(KeyboardShortcut) ? KeyboardShortcut.Parse(text) : Enum.Parse(typeof(T), text));
        return entry;
    }
}

public class ConfigEntry<T>
{
    public T Value { get; internal set; }
}

public struct KeyboardShortcut
{
    readonly KeyCode mainKey;
    readonly KeyCode[] modifiers;

    public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        this.mainKey = mainKey;
        this.modifiers = modifiers;
    }

    /// <summary>"X + LeftAlt": the main key first, then the modifiers.</summary>
    internal static object Parse(string text)
    {
        var keys = text.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim())).ToArray();
        return new KeyboardShortcut(keys[0], keys[1..]);
    }

    /// <summary>True in the frame in which the main key went down while every modifier is held.</summary>
    public bool IsDown() => Input.GetKeyDown(mainKey) && modifiers.All(Input.GetKey);
}
