// Stand-in for the Unity engine: game objects, their components and sound clips, only the members
// that the plugin, the example and the tests call. Not the engine: nothing is rendered or heard, a
// played clip is written to the console, and MonoBehaviour.RunFrame runs one frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum HideFlags
{
    None = 0,
    HideAndDontSave = 61
}

public class Object
{
    private static int lastInstanceID;
    private readonly int instanceID = ++lastInstanceID;

    public HideFlags hideFlags { get; set; }

    public int GetInstanceID() => instanceID;

    /// <summary>
    /// The engine frees the object after t seconds; here the garbage collector frees it.
    /// </summary>
    public static void Destroy(Object obj, float t)
    {
    }

    public static implicit operator bool(Object o) => (object)o != null;
}

public class Transform
{
    public Transform parent { get; set; }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> all = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();

    public Transform transform { get; } = new Transform();

    public GameObject()
    {
        all.Add(this);
    }

    /// <summary>
    /// Creates the component and calls its Awake, as the engine does.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        component.Call("Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal void Call(string method) =>
        GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
}

public class MonoBehaviour : Component
{
    private bool started;

    /// <summary>
    /// Runs one engine frame: Start once, then Update, on every behaviour that has them.
    /// </summary>
    public static void RunFrame()
    {
        foreach (MonoBehaviour behaviour in GameObject.all.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
        {
            if (!behaviour.started)
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            behaviour.Call("Update");
        }
    }
}

public class AudioClip : Object
{
    public string name { get; private set; }
    public int frequency { get; private set; }
    internal float[] samples;

    public float length => (float)samples.Length / frequency;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
    {
        return new AudioClip { name = name, frequency = frequency, samples = new float[lengthSamples * channels] };
    }

    public bool SetData(float[] data, int offsetSamples)
    {
        Array.Copy(data, 0, samples, offsetSamples, Math.Min(data.Length, samples.Length - offsetSamples));
        return true;
    }
}

public class AudioSource : Component
{
    public List<AudioClip> played { get; } = new List<AudioClip>();

    public void PlayOneShot(AudioClip clip)
    {
        played.Add(clip);
        float peak = clip.samples.Select(s => Math.Abs(s)).DefaultIfEmpty().Max();
        Console.WriteLine($"[AudioSource] played {clip.name}: {clip.length:0.00} s, peak {peak:0.00}");
    }
}

public static class Debug
{
}
