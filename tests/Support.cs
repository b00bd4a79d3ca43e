using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the example's scenes on a fresh engine stand-in.</summary>
static class Scene
{
    public static void Load(System.Action register, int index = 0, int seed = 1)
    {
        EngineHost.Reset();
        EngineHost.DeltaTime = 1f / 60f;
        Random.InitState(seed);
        register();
        EngineHost.LoadScene(index);
    }

    public static T Get<T>(string name) where T : class => GameObject.Find(name).GetComponent<T>();
    public static Transform At(string name) => GameObject.Find(name).transform;
}

static class Near
{
    public static void Equal(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");
}
