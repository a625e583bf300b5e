// The start: runs the game in the engine stand-in with scripted input, as a player would play it,
// and prints one line for each thing that happens. Usage: dotnet run --project example [METRICS_URL]
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Until prints a scene load or a subtitle only when it differs from these. level starts as
    /// "00_Logo" because Main prints that first load itself.
    /// </summary>
    private static string level = "00_Logo", subtitle = "";
    /// <summary>
    /// This counts the Engine.Played entries already printed, so each sound is printed once across
    /// all calls to Until.
    /// </summary>
    private static int played;

    public static int Main(string[] args)
    {
        // With no argument, Level1 builds no metrics objects and the metrics query at the end is
        // skipped.
        Scenes.MetricsServer = args.Length > 0 ? args[0] : null;
        Engine.Reset(Path.Combine(Path.GetTempPath(), "magnet-example-prefs.txt"));
        // A fixed seed makes the random picks, and so the printed output, repeat from run to run.
        UnityEngine.Random.seed = 1;
        // The scenes must be registered before LoadLevel can find "00_Logo" by name.
        Scenes.Register();
        Engine.LoadLevel("00_Logo");
        Say("scene loaded: 00_Logo");

        // The Logo scene's SplashScreen has loadMenu set, which leads on to the menu. This waits
        // up to 20 seconds of frames and throws a TimeoutException otherwise.
        Until(() => Application.loadedLevelName == "10_InitialMenu", 20);
        GameObject english = GameObject.Find("/Menu/EnglishButton");
        english.SendMessage("OnMouseEnter");
        Say("menu: English highlighted: " + english.GetComponentInChildren<Projector>().enabled);
        english.SendMessage("OnMouseUp");
        Say("menu: English chosen, saved LANG = " + PlayerPrefs.GetString("LANG"));
        GameObject.Find("/Menu/PlayButton").SendMessage("OnMouseUp");
        Animation cameraAnimation = Camera.main.GetComponent<Animation>();
        Say("menu: Play clicked, camera plays its Play animation: " + cameraAnimation.isPlaying);
        // This waits for the camera's 2-second Play clip from Scenes.Menu to end. Setting play on
        // the Play component afterwards is what the wait for "20_Level_1" depends on.
        Until(() => !cameraAnimation.isPlaying, 5);
        ((Play)UnityEngine.Object.FindObjectOfType(typeof(Play))).play = true;

        Until(() => Application.loadedLevelName == "20_Level_1", 5);
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        CameraOrientedCharacterController boy = player.GetComponent<CameraOrientedCharacterController>();
        // One frame lets the intro start, so the check on the next line sees control taken.
        Engine.Step();
        Say("intro: the camera slides along IntroPath, control taken: " + !boy.isControllable);
        // The intro's clips and sounds are 12 seconds long (Fill with 12f in Scenes.Intro), which
        // fits within this 20-second limit.
        Until(() => boy.isControllable, 20);
        Say("intro: narration over, control handed back");

        Engine.Step();
        Magnet magnet = player.GetComponentInChildren<Magnet>();
        Metal can = GameObject.Find("Soda_Can").GetComponent<Metal>();
        Say("magnet: charged = " + magnet.IsCharged);
        // A Vertical axis of 1 walks the player forward along z toward the can at z = 6. The wait
        // ends when the can's isDetached turns false.
        Input.SetAxis("Vertical", 1);
        Vector3 start = player.transform.position;
        Until(() => !can.isDetached, 5);
        Say("player: walked from " + start + " to " + player.transform.position);
        Say("magnet: pulled the can, it sticks to the body; held mass " + magnet.Mass);
        Input.SetAxis("Vertical", 0);

        // Explode is set both as a button and as an axis, and both are cleared together after
        // release.
        Input.SetButton("Explode", true);
        Input.SetAxis("Explode", -1);
        ShockWave wave = player.GetComponentInChildren<ShockWave>();
        // The shockwave's scale is read as soon as its x passes 4, within at most 3 seconds.
        Until(() => wave.transform.localScale.x > 4, 3);
        Say("magnet: Explode held, shockwave grows to " + wave.transform.localScale.x.ToString("0.0") + "; power left " + magnet.currentDischargePower);
        Say("can: thrown outward at " + can.rigidbody.velocity.magnitude.ToString("0") + " units/s");
        Input.SetButton("Explode", false);
        Input.SetAxis("Explode", 0);
        // Five frames pass after release before the recharge is read.
        Engine.Step(5);
        Say("magnet: Explode released, recharged = " + magnet.IsCharged);

        // obj is the Gate that Scenes.Switch hands to the receiver, 3 units beyond the switch at z
        // = 20.
        GameObject gate = GameObject.Find("GateReceiver").GetComponent<SwitchReceiverGameObjectOnOff>().obj;
        Say("switch: gate on = " + gate.active);
        Input.SetAxis("Vertical", 1);
        // Walking on from the can passes the checkpoint at z = 14 before the switch, which is why
        // lastCheckPoint is printed afterwards.
        Until(() => gate.active, 10);
        Input.SetAxis("Vertical", 0);
        Say("switch: the player stepped on it, gate on = " + gate.active);
        Say("checkpoint: stored at " + boy.lastCheckPoint);
        if (Scenes.MetricsServer != null)
        {
            Metrics metrics = Metrics.GetInstance();
            WWWForm form = new WWWForm();
            form.AddField("service", "objectsessions");
            form.AddField("game", metrics.GameName);
            form.AddField("level", Metrics.GetSceneName());
            form.AddField("object", player.name);
            // The result is read straight after the WWW is built. Its error is printed if there is
            // one, and otherwise the server's text.
            WWW sessions = new WWW(metrics.ServerAdress + metrics.ServerScript, form);
            Say("metrics: the server returns the sessions of " + player.name + " (id:samples:playtime:created): " + (sessions.error ?? sessions.text));
        }
        Say("end");
        return 0;
    }

    private static void Say(string line) { Console.WriteLine(line); }

    /// <summary>Runs frames until the condition holds, printing scene loads, subtitles and sounds.</summary>
    private static void Until(Func<bool> done, float seconds)
    {
        // Time here counts Engine.FrameTime per step rather than the wall clock, so the loop runs
        // at most seconds / FrameTime frames.
        for (float t = 0; t < seconds; t += Engine.FrameTime)
        {
            Engine.Step();
            if (Application.loadedLevelName != level) Say("scene loaded: " + (level = Application.loadedLevelName));
            // The first label drawn in the frame is taken as the subtitle, with its line breaks
            // shown as " / ".
            GUI.Item label = Engine.Drawn.FirstOrDefault(i => i.kind == "label");
            string text = label == null ? "" : label.text.Replace("\n", " / ");
            // An empty label is never printed but is still stored, so a line that reappears after
            // a gap prints again.
            if (text != subtitle && text != "") Say("subtitle: " + text);
            subtitle = text;
            for (; played < Engine.Played.Count; played++) Say("sound: " + Engine.Played[played]);
            // The condition is checked after the frame's output, so whatever happened on the last
            // frame is printed first.
            if (done()) return;
        }
        throw new TimeoutException("the example did not reach its next step");
    }
}
