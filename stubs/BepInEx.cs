// Stand-in for the BepInEx mod loader: the plugin attribute and base class. Not the loader: the host
// adds the plugin as a component itself.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }

    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }
}

public class PluginInfo
{
    public BepInPlugin Metadata { get; internal set; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected ManualLogSource Logger { get; }
    public ConfigFile Config { get; }
    public PluginInfo Info { get; }

    protected BaseUnityPlugin()
    {
        BepInPlugin metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Info = new PluginInfo { Metadata = metadata };
        Logger = new ManualLogSource(metadata.Name);
        Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
    }
}
