// Stand-in for the Unity engine, with a player loop and no GPU or screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine;

public class HideInInspectorAttribute : Attribute { }

public enum KeyCode { Tab }

public struct Vector2(float x, float y)
{
    public float x = x, y = y;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
}

public struct Vector2Int(int x, int y)
{
    public int x = x, y = y;
    public static Vector2Int zero;
    public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);
    public static implicit operator Vector2(Vector2Int v) => new(v.x, v.y);
}

public struct Vector3
{
    /// <summary>
    /// Unlike Unity's Vector3, this has no z component.
    /// </summary>
    public float x, y;
}

public struct Vector4(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;
}

public struct Color(float r, float g, float b, float a)
{
    public float r = r, g = g, b = b, a = a;
    public static Color black = new(0, 0, 0, 1);
}

public static class Mathf
{
    public const float PI = MathF.PI;
}

public static class Random
{
    static readonly System.Random random = new();
    public static int Range(int min, int max) => random.Next(min, max);
    /// <summary>
    /// The maximum is never returned here, whereas Unity's float Range includes it.
    /// </summary>
    public static float Range(float min, float max) => min + (max - min) * random.NextSingle();

    public static Vector2 insideUnitCircle
    {
        get
        {
            var (sin, cos) = MathF.SinCos(Range(0, 2 * Mathf.PI));
            return new Vector2(cos, sin) * MathF.Sqrt(random.NextSingle());
        }
    }
}

public static class Time
{
    public static float deltaTime, fixedDeltaTime = 0.02f, time;
}

public static class Input
{
    public static Vector3 mousePosition;
    public static bool mouseHeld;
    public static KeyCode? keyDown;
    /// <summary>
    /// Every button number reads the same held flag, unlike Unity, which tracks each button
    /// separately.
    /// </summary>
    public static bool GetMouseButton(int button) => mouseHeld;
    public static bool GetKeyDown(KeyCode key) => keyDown == key;
}

public static class Debug
{
    public static void LogError(object message) => Console.Error.WriteLine(message);
}

public static class Application
{
    public static event Action quitting;
    public static void Quit() => quitting?.Invoke();
}

public class Object
{
    internal bool destroyed;

    public static implicit operator bool(Object o) => o != null && !o.destroyed;
    static GameObject Owner(Object o) => o as GameObject ?? ((Component)o).gameObject;
    /// <summary>
    /// Destroying a component marks its whole GameObject here, whereas Unity removes just that
    /// component.
    /// </summary>
    public static void Destroy(Object o) => Owner(o).doomed = true;
    public static void DontDestroyOnLoad(Object o) => Owner(o).kept = true;

    internal static void DestroyDoomed()
    {
        foreach (var o in GameObject.all.FindAll(o => o.doomed))
        {
            o.components.ForEach(c => GameObject.Send(c, "OnDestroy"));
            o.components.ForEach(c => c.destroyed = true);
            o.destroyed = true;
            GameObject.all.Remove(o);
        }
    }
}

public class Component : Object
{
    public GameObject gameObject;
    internal bool started;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component { }

public class GameObject : Object
{
    public static readonly List<GameObject> all = new();
    internal readonly List<Component> components = new();
    internal bool active = true, kept, doomed;

    public GameObject() { all.Add(this); }
    public T GetComponent<T>() where T : Component => components.Find(c => c is T) as T;
    public void SetActive(bool value) { active = value; }

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        Send(c, "Awake");
        return c;
    }

    internal static void Send(Component c, string message)
    {
        var method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        try
        {
            // Every parameter gets null, so OnRenderImage receives no source or destination
            // texture, unlike Unity.
            method?.Invoke(c, new object[method.GetParameters().Length]);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogError(e.InnerException);
        }
    }

    public static void Frame()
    {
        // Each frame advances exactly fixedDeltaTime and runs FixedUpdate once, whereas Unity
        // measures real frame time and may run FixedUpdate several times or not at all.
        Time.deltaTime = Time.fixedDeltaTime;
        List<Component> behaviours = new();
        all.FindAll(o => o.active).ForEach(o => behaviours.AddRange(o.components));
        foreach (var b in behaviours.FindAll(b => !b.started))
        {
            b.started = true;
            Send(b, "Start");
        }
        foreach (var message in new[] { "FixedUpdate", "Update", "OnRenderImage" })
        {
            behaviours.FindAll(b => b && b.gameObject.active).ForEach(b => Send(b, message));
        }
        Time.time += Time.deltaTime;
        Input.keyDown = null;
        EndFrame();
    }

    public static void EndFrame()
    {
        DestroyDoomed();
        SceneManagement.SceneManager.Load();
    }
}

public class RectTransform : Component
{
    public Vector3 position;
}

public class AudioSource : Component
{
    public float volume = 1;
}

public class RenderTexture(int width, int height, int depth)
{
    public int width = width, height = height;
    public bool enableRandomWrite;
    public void Create() { }
}

public static class Graphics
{
    public static void Blit(RenderTexture source, RenderTexture destination) { }
}

public class ComputeBuffer(int count, int stride)
{
    public Array data;
    public bool disposed;
    public void SetData(Array values) { data = (Array)values.Clone(); }
    public void GetData(Array values) { data.CopyTo(values, 0); }
    public void Dispose() { disposed = true; }
}

public class ComputeShader
{
    readonly List<string> kernels;
    public readonly Dictionary<(int, string), object> values = new();
    public readonly List<(int kernel, int x, int y, int z)> dispatches = new();

    public ComputeShader(string source) { kernels = Regex.Matches(source, @"#pragma kernel (\w+)").Select(m => m.Groups[1].Value).ToList(); }

    public int FindKernel(string name) => kernels.Contains(name) ? kernels.IndexOf(name) : throw new ArgumentException(name);

    public void SetFloat(string name, float value) => values[(-1, name)] = value;
    public void SetFloats(string name, float[] value) => values[(-1, name)] = value;
    public void SetInt(string name, int value) => values[(-1, name)] = value;
    public void SetInts(string name, int[] value) => values[(-1, name)] = value;
    public void SetTexture(int kernel, string name, RenderTexture texture) => values[(kernel, name)] = texture;
    public void SetBuffer(int kernel, string name, ComputeBuffer buffer) => values[(kernel, name)] = buffer;
    /// <summary>
    /// Nothing runs on a GPU here; the call is only recorded.
    /// </summary>
    public void Dispatch(int kernel, int x, int y, int z) => dispatches.Add((kernel, x, y, z));
}
