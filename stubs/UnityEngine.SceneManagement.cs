// Stand-in for Unity's scene loading.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name;
}

public static class SceneManager
{
    public static readonly Dictionary<string, Action> scenes = new();
    static Scene active;
    static string loading;

    public static Scene GetActiveScene() => active;
    public static void LoadScene(string name) { loading = name; }

    internal static void Load()
    {
        if (loading != null)
        {
            GameObject.all.FindAll(o => !o.kept).ForEach(Object.Destroy);
            active.name = loading;
            loading = null;
            // An unregistered name throws here, while Unity logs an error at LoadScene instead.
            scenes[active.name]();
            Object.DestroyDoomed();
        }
    }
}
