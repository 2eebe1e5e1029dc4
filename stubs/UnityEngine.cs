// Stand-in for Unity's UnityEngine: what the plugin calls, and the state a host sets to drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object { public string name; }

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component { }

public class GameObject : Object
{
    public readonly Transform transform = new();
    private readonly List<Component> _components = new();
    public GameObject(string name) { this.name = name; }

    // As in Unity, Awake runs before AddComponent returns.
    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this, name = name };
        _components.Add(c);
        typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(c, null);
        return c;
    }

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
}

public class Transform { public Vector3 position; }

public record struct Vector3(float x, float y, float z)
{
    public static float Distance(Vector3 a, Vector3 b) =>
        MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
}

public static class Mathf { public static int RoundToInt(float f) => (int)Math.Round(f); }

// Set by the host: game time in seconds, and the key down this frame.
public static class Time { public static float time; }
public static class Input { public static string keyDown; }
