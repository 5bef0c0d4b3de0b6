// Stand-in for the plug-in loader's library: the plug-in attribute, the plug-in base class and its paths (small working replacement).
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

/// <summary>Marks a class as a loader plug-in: its unique id, display name and version.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class BepInPlugin : Attribute
{
    public string GUID { get; }
    public string Name { get; }
    public Version Version { get; }

    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID; this.Name = Name;
        this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
    }
}

/// <summary>
/// Base of every plug-in. The loader puts each on its own GameObject; Config and Logger are made
/// from the class's [BepInPlugin] on first use.
/// </summary>
public abstract class BaseUnityPlugin : MonoBehaviour
{
    ConfigFile config;
    ManualLogSource logger;

    /// <summary>The [BepInPlugin] of this class.</summary>
    BepInPlugin Info => (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin), true);

    /// <summary>The plug-in's settings: &lt;GUID&gt;.cfg in Paths.ConfigPath.</summary>
    public ConfigFile Config => config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"), Info);

    /// <summary>Log lines tagged with the plug-in's name.</summary>
    protected ManualLogSource Logger => logger ??= new ManualLogSource(Info.Name);
}

/// <summary>Folders the loader uses, under the game folder the host sets.</summary>
public static class Paths
{
    static string game = Directory.GetCurrentDirectory();

    /// <summary>BepInEx/config under the game folder (the current directory until the host sets it).</summary>
    public static string ConfigPath => Path.Combine(game, "BepInEx", "config");

    /// <summary>Host-facing: points every path at this game folder.</summary>
    public static void SetGamePath(string folder) => game = Path.GetFullPath(folder);
}
