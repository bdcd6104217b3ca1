using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: the engine is one static world, so each test starts from an empty one.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected static readonly Color Red = new Color(1, 0, 0), Blue = new Color(0, 0, 1);

    protected EngineTest()
    {
        EngineHost.Reset();
        CameraManager.CameraMode = CameraMode.RightSide;
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    /// <summary>The example's scene as the program builds it, changed by configure before it loads.</summary>
    protected static GameScene Scene(Action<GameScene> configure = null)
    {
        GameScene scene = GameScene.Build();
        configure?.Invoke(scene);
        return scene.Load();
    }

    protected static void Run(float seconds)
    {
        EngineHost.Run(seconds);
    }

    /// <summary>A new scene object with the component, inactive until the test activates it.</summary>
    protected static T Make<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }
}
