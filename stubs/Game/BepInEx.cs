// Stand-in for BepInEx's plugin base (BepInEx): the plugin attribute and a MonoBehaviour base whose
// Config is the plugin's config file. Written from the plugin's calls; it is not BepInEx's code.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;

    public string GUID { get; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    /// <summary>BepInEx/config/&lt;GUID&gt;.cfg under the working directory.</summary>
    protected ConfigFile Config { get; }

    protected BaseUnityPlugin() =>
        Config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
}
