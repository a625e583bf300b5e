using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty engine stand-in, with its own preferences file.</summary>
public abstract class GameTest
{
    protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), "magnet-test-prefs-" + Guid.NewGuid() + ".txt");

    protected GameTest()
    {
        Engine.Reset(prefsFile);
        UnityEngine.Random.seed = 1;
        Scenes.MetricsServer = null;
    }

    /// <summary>A scene with the camera, the narrator and the boy at the origin, its builder's extras added.</summary>
    protected GameObject Level(Action extras = null)
    {
        GameObject player = null;
        Engine.Build(() =>
        {
            Scenes.MainCamera();
            Scenes.Narrator();
            player = Scenes.Player(Vector3.zero);
            if (extras != null) extras();
        });
        Engine.Step();
        return player;
    }

    /// <summary>Runs frames until the condition holds; fails after the given seconds of game time.</summary>
    protected static void Until(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds; t += Engine.FrameTime)
        {
            Engine.Step();
            if (done()) return;
        }
        Assert.Fail("not reached within " + seconds + " s");
    }

    protected static void Seconds(float seconds) { Engine.Step((int)Math.Round(seconds / Engine.FrameTime)); }

    /// <summary>Return, as the player presses it to skip the intro of a level just loaded.</summary>
    protected static void SkipIntro()
    {
        Engine.Step();
        Input.SetKey(KeyCode.Return, true);
        Engine.Step(2);
        Input.SetKey(KeyCode.Return, false);
    }

    /// <summary>Level 1 loaded as the game loads it, its intro skipped.</summary>
    protected static void PlayLevel1()
    {
        Scenes.Register();
        Engine.LoadLevel("20_Level_1");
        SkipIntro();
    }

    protected static void Hold(string button, bool down)
    {
        Input.SetButton(button, down);
        Input.SetAxis(button, down ? -1 : 0);
    }
}
