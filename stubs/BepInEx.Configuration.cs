// Stand-in for BepInEx's settings: reads the plugin's settings file in the loader's format ([Section]
// lines, Key = Value lines, # comments); Bind returns the file's value, else the default. Never writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();

    public ConfigFile(string path)
    {
        if (!File.Exists(path))
        {
            return;
        }
        string section = "";
        foreach (string line in File.ReadAllLines(path))
        {
            string text = line.Trim();
            int equals = text.IndexOf('=');
            if (text.StartsWith("[") && text.EndsWith("]"))
            {
                section = text.Substring(1, text.Length - 2).Trim();
            }
            else if (!text.StartsWith("#") && equals > 0)
            {
                values[(section, text.Substring(0, equals).Trim())] = text.Substring(equals + 1).Trim();
            }
        }
    }

    /// <summary>
    /// Unlike BepInEx, which returns the existing entry for a key already bound, writes the file
    /// and holds values to the acceptable values, this returns a new entry on every call, never
    /// writes and checks nothing.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        T value = values.TryGetValue((section, key), out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        return new ConfigEntry<T> { Value = value };
    }
}

public class ConfigEntry<T>
{
    public T Value { get; set; }
}

public class ConfigDescription
{
    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    public object[] Tags { get; }

    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description;
        AcceptableValues = acceptableValues;
        Tags = tags;
    }
}

public abstract class AcceptableValueBase
{
}

public class AcceptableValueList<T> : AcceptableValueBase
{
    public T[] AcceptableValues { get; }

    public AcceptableValueList(params T[] acceptableValues)
    {
        AcceptableValues = acceptableValues;
    }
}

public class AcceptableValueRange<T> : AcceptableValueBase
{
    public T MinValue { get; }
    public T MaxValue { get; }

    public AcceptableValueRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }
}
