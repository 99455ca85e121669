using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the example's Level through the engine stand-in, as the program does.</summary>
public abstract class LevelTest
{
    readonly StringWriter output = new();
    protected string Output => output.ToString();

    protected LevelTest()
    {
        Console.SetOut(output);
        Time.timeScale = 1f;
        Program.RegisterScenes();
        Engine.Load("Level");
    }

    protected static void Hold(int frames, params KeyCode[] keys)
    {
        for (int i = 0; i < frames; i++) Engine.Frame(keys);
    }

    protected static T Get<T>(string name) where T : class => Program.Get<T>(name);
    protected static Transform Player => Get<Transform>("Player");
    protected static Vector2 Velocity => Get<Rigidbody2D>("Player").linearVelocity;
    protected static string[] States => Program.States(Get<Animator>("Player"));
    protected int Count(string text) => Output.Split(text).Length - 1;

    // Stands the player facing the object, charges past the charge time and lets go.
    protected static void Possess(string name)
    {
        Player.localPosition = new Vector3(Get<Transform>(name).position.x - 1.2f, 0.5f, 0);
        Hold(40, KeyCode.F);
        Hold(1);
    }

    protected static void Release() => Hold(1, KeyCode.F);
}
