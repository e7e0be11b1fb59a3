// Stand-in for BepInEx's settings: Bind returns an entry holding the default value.
namespace BepInEx.Configuration;

public class ConfigFile
{
    public ConfigFile(string path)
    {
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        return new ConfigEntry<T> { Value = defaultValue };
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
