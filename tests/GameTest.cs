using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine is static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test gets an empty PlayerPrefs folder and keeps what the game prints; a script exception fails it.
public abstract class GameTest : IDisposable
{
    readonly string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    readonly TextWriter stdout = Console.Out, stderr = Console.Error;
    protected readonly StringWriter output = new StringWriter();
    readonly StringWriter errors = new StringWriter();

    protected GameTest()
    {
        Console.SetOut(output);
        Console.SetError(errors);
    }

    public void Dispose()
    {
        Console.SetOut(stdout);
        Console.SetError(stderr);
        if (Directory.Exists(data)) Directory.Delete(data, true);
        Assert.True(errors.ToString() == "", errors.ToString());
    }

    // A fresh start of the app, as the host makes it.
    protected void Setup(int seed, RuntimePlatform platform = RuntimePlatform.Android)
    {
        Game.Setup(data, platform, seed);
    }

    protected void StartRoad(int seed, RuntimePlatform platform = RuntimePlatform.Android)
    {
        Setup(seed, platform);
        Engine.LoadScene(0);
    }

    protected static void Do(params string[] lines)
    {
        foreach (string line in lines) Game.Do(line);
    }

    // The component of an active object of that name (a scene may hold other objects of the same name).
    protected static T Find<T>(string name) where T : Component
    {
        foreach (T c in UnityEngine.Object.FindObjectsOfType<T>()) if (c.name == name) return c;
        return null;
    }

    protected static string Shown(string textName)
    {
        return Find<Text>(textName).text;
    }

    protected static bool Showing(string buttonName)
    {
        Button b = Find<Button>(buttonName);
        return b != null && b.isActiveAndEnabled;
    }

    protected static Vector3 PlayerPosition()
    {
        return GameObject.Find("Player").transform.position;
    }

    protected static MainGame Road()
    {
        return UnityEngine.Object.FindObjectOfType<MainGame>();
    }

    // Past the title, a drive, then the crash.
    protected static void DriveToCrash()
    {
        Do("wait 5", "click Play", "wait 240");
        Crash();
    }

    // A swerve into the oncoming lanes until the crash.
    protected static void Crash()
    {
        Do("hold left 40");
        for (int i = 0; i < 900 && !Road().gameOver; i++) Engine.Frame();
        Assert.True(Road().gameOver, "no crash");
        Do("wait 90");
    }
}
