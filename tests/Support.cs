/*
 * Shared helpers for the test classes: Scene.Load resets EngineHost, fixes the step and random
 * seed, registers the scenes and loads one; Get and At look objects up by name; Near compares
 * vectors by distance. Parallel runs are turned off because every test drives the same static
 * EngineHost.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the example's scenes on a fresh engine stand-in.</summary>
static class Scene
{
    /// <summary>
    /// The fixed 1/60 s step and seed make frame-count assertions repeatable. Passing playing false
    /// loads the scene with Playing off.
    /// </summary>
    public static void Load(System.Action register, int index = 0, int seed = 1, bool playing = true)
    {
        EngineHost.Reset();
        EngineHost.Playing = playing;
        EngineHost.DeltaTime = 1f / 60f;
        Random.InitState(seed);
        register();
        EngineHost.LoadScene(index);
    }

    /// <summary>
    /// GameObject.Find returns null for an unknown name, so a misspelt name fails the test with a
    /// null reference.
    /// </summary>
    public static T Get<T>(string name) where T : class => GameObject.Find(name).GetComponent<T>();
    public static Transform At(string name) => GameObject.Find(name).transform;

    /// <summary>The scripts of type T on active scene objects.</summary>
    public static T[] All<T>() where T : Component =>
        EngineHost.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c != null).ToArray();
}

static class Near
{
    /// <summary>
    /// The tolerance is a Euclidean distance, 0.01 by default.
    /// </summary>
    public static void Equal(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");
}
