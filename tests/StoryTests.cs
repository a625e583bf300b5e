/*
 * Tests narration and subtitles, the menus and pause screen, level flow after death or restart,
 * and the witch cutscene. Subtitle reads the first label drawn in the frame, so it gives null when
 * no label is drawn, and Line builds a Narration whose subtitles take ids from 3 upward, one per
 * given start time. LevelFlowTests kills the player by placing a KillMachine trigger just above
 * it, then fetches the player again by tag because the reloaded level has a new player object.
 * WitchTests assembles the whole cutscene in WitchScene and keeps the cutscene, witch and sister
 * in fields for the tests to drive and inspect.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StoryTests : GameTest
{
    private static string Subtitle()
    {
        // Only the first label counts; a frame with no label yields null, which the tests use to
        // confirm that narration has ended.
        GUI.Item label = Engine.Drawn.FirstOrDefault(i => i.kind == "label");
        return label == null ? null : label.text;
    }

    private static Narration Line(string clip, float length, params float[] subtitleTimes)
    {
        Narration n = new Narration { audio = new AudioClip(clip, length) };
        for (int i = 0; i < subtitleTimes.Length; i++) n.subs.Add(new Subtitle(i + 3, subtitleTimes[i]));
        return n;
    }

    [Fact]
    public void NarratorPlaysQueuedClipsOneAtATimeWithTheirSubtitlesInTheSavedLanguage()
    {
        // Saved before Level runs, so the subtitles that follow come out in Danish.
        PlayerPrefs.SetString("LANG", "DAN");
        Level();
        NarratorManager narrator = GameObject.FindGameObjectWithTag("NarratorManager").GetComponent<NarratorManager>();
        narrator.AddClipToQue(Line("first", 2, 0, 1));
        narrator.AddClipToQue(Line("second", 1, 0));
        Engine.Step(2);
        Assert.Equal("first", narrator.audio.clip.name);
        Assert.Equal("Danish line 3", Subtitle());
        Seconds(1);
        Assert.Equal("Danish line 4", Subtitle());
        Assert.Equal("first", narrator.audio.clip.name);
        // first lasts 2 seconds, and 1 plus 1.1 seconds passes its end, so the queue has moved on
        // to second; 1.1 more passes second's 1-second length, leaving nothing playing and no
        // label.
        Seconds(1.1f);
        Assert.Equal("second", narrator.audio.clip.name);
        Assert.Equal("Danish line 3", Subtitle());
        Seconds(1.1f);
        Assert.False(narrator.isPlaying());
        Assert.Null(Subtitle());
    }

    [Fact]
    public void EnglishLinesTooWideForTheScreenAreSplitInTwo()
    {
        Level();
        NarratorManager narrator = GameObject.FindGameObjectWithTag("NarratorManager").GetComponent<NarratorManager>();
        Narration n = new Narration { audio = new AudioClip("long", 2) };
        // Subtitle id 2 is expected to be too wide in English, so the label must split at a
        // newline into exactly two lines, each longer than 20 characters.
        n.subs.Add(new Subtitle(2, 0));
        narrator.AddClipToQue(n);
        Engine.Step(3);
        string[] lines = Subtitle().Split('\n');
        Assert.Equal(2, lines.Length);
        Assert.All(lines, l => Assert.True(l.Length > 20));
    }

    [Fact]
    public void DemagHelperQueuesItsHintsAndCompletePuzzleTriggerPlaysItsThemeOnce()
    {
        DemagHelper helper = null;
        GameObject puzzle = null;
        GameObject player = Level(() =>
        {
            Scenes.Make("Charger", Vector3.zero).AddComponent<SetInitiallyCharged>();
            // The zone lies two units ahead of the player, so walking forward enters it; once
            // help1 plays the player stops, and the later hints must still follow one second
            // apart.
            GameObject zone = Scenes.Make("DemagZone", new Vector3(0, 1, 2), null, "Untagged", "Trigger");
            Scenes.Shape<BoxCollider>(zone, true);
            helper = zone.AddComponent<DemagHelper>();
            Scenes.Fill(helper, null, 0.5f);
            helper.timeBetweenHelp = 1;
            puzzle = Scenes.Make("PuzzleDone", new Vector3(0, 1, 30));
            Scenes.Shape<BoxCollider>(puzzle, true);
            puzzle.AddComponent<CompletePuzzleTrigger>().puzzleCompletedTheme = new AudioClip("puzzleTheme", 1);
        });
        Input.SetAxis("Vertical", 1);
        Until(() => Engine.Played.Contains("help1"), 1);
        Input.SetAxis("Vertical", 0);
        Seconds(3.2f);
        // Exactly four hints in order, with no repeats, within the second of walking plus 3.2
        // seconds.
        Assert.Equal(new[] { "help1", "help2", "help3", "help4" }, Engine.Played.Where(p => p.StartsWith("help")).ToArray());
        // Entering, leaving and re-entering the puzzle trigger must still play the theme only
        // once, and the trigger object is expected to be destroyed.
        player.transform.position = new Vector3(0, 0, 30);
        Engine.Step(2);
        player.transform.position = new Vector3(0, 0, 20);
        Engine.Step(2);
        player.transform.position = new Vector3(0, 0, 30);
        Engine.Step(2);
        Assert.Single(Engine.Played, "puzzleTheme");
        Assert.False(puzzle);
    }

    [Fact]
    public void IntroSlidesTheCameraWhileNarratingThenHandsBackControl()
    {
        // During the intro the player and the third-person camera are disabled; after 4 seconds
        // the camera is expected within 12 units of (10, 8, -10) with the first English line
        // shown, and 8.2 seconds later control returns and IntroCamera is gone.
        GameObject player = Level(() => Scenes.Intro());
        CameraOrientedCharacterController boy = player.GetComponent<CameraOrientedCharacterController>();
        Assert.False(boy.isControllable);
        Assert.False(player.GetComponent<ThirdPersonCamera>().isEnabled);
        Seconds(4);
        Assert.True(Vector3.Distance(Camera.main.transform.position, new Vector3(10, 8, -10)) < 12);
        Assert.Equal("English line 1", Subtitle());
        Seconds(8.2f);
        Assert.True(boy.isControllable);
        Assert.True(player.GetComponent<ThirdPersonCamera>().isEnabled);
        Assert.False(GameObject.Find("IntroCamera"));
    }

    [Fact]
    public void ReturnSkipsTheIntro()
    {
        GameObject player = Level(() => Scenes.Intro());
        NarratorManager narrator = GameObject.FindGameObjectWithTag("NarratorManager").GetComponent<NarratorManager>();
        Seconds(1);
        // Return after one second must end the intro in a single step: control back and both the
        // narrator queue and its audio stopped.
        Input.SetKey(KeyCode.Return, true);
        Engine.Step();
        Assert.True(player.GetComponent<CameraOrientedCharacterController>().isControllable);
        Assert.False(narrator.isPlaying());
        Assert.False(narrator.audio.isPlaying);
    }

    [Fact]
    public void SplashFadesToTheMenuWhoseButtonsHighlightSaveTheLanguageAndPlay()
    {
        Scenes.Register();
        // At half stream progress the logo level is still loaded after 6 seconds; setting progress
        // to 1 lets it move to the menu within 2.2 seconds.
        Application.streamProgress = 0.5f;
        Engine.LoadLevel("00_Logo");
        Seconds(6);
        Assert.Equal("00_Logo", Application.loadedLevelName);
        Application.streamProgress = 1;
        Until(() => Application.loadedLevelName == "10_InitialMenu", 2.2f);
        Assert.True(Application.loadedLevelName == "10_InitialMenu");
        GameObject danish = GameObject.Find("/Menu/DanishButton");
        // Hovering the Danish button turns its projector on and leaving turns it off; clicking
        // starts the Cans Danish animation and writes LANG with DAN to the prefs file,
        // tab-separated.
        danish.SendMessage("OnMouseEnter");
        Assert.True(danish.GetComponentInChildren<Projector>().enabled);
        danish.SendMessage("OnMouseExit");
        Assert.False(danish.GetComponentInChildren<Projector>().enabled);
        danish.SendMessage("OnMouseUp");
        Assert.True(GameObject.Find("/Menu/Cans").animation["Danish"].enabled);
        Assert.Contains("LANG\tDAN", File.ReadAllLines(prefsFile));
        GameObject.Find("/Menu/PlayButton").SendMessage("OnMouseUp");
        // The play button is expected to start the camera's Play animation and mute the camera
        // audio.
        Assert.True(Camera.main.animation["Play"].enabled);
        Assert.Equal(0f, Camera.main.audio.volume);
        ((Play)Object.FindObjectOfType(typeof(Play))).play = true;
        Until(() => Application.loadedLevelName == "20_Level_1", 1.2f);
        Engine.Step(2);
        Assert.Equal("Danish line 0", Subtitle());
    }

    [Fact]
    public void PauseStopsTimeAndItsSlidersSetAndSaveSensitivityAndBrightness()
    {
        Pause pause = null;
        GameObject player = Level(() => { pause = Scenes.Make("PauseMenu", Vector3.zero).AddComponent<Pause>(); Scenes.Fill(pause); });
        // P is pressed on one step and released on the next, after which time must be stopped and
        // the cursor shown.
        Input.SetKey(KeyCode.P, true);
        Engine.Step();
        Input.SetKey(KeyCode.P, false);
        Engine.Step();
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Screen.showCursor);
        GUI.Item[] sliders = Engine.Drawn.Where(i => i.kind == "slider").ToArray();
        Assert.Contains(Engine.Drawn, i => i.text == "Main Menu");
        // Clicking just inside the right end of the first slider is expected to give a sensitivity
        // multiplier of 1, and clicking the left end of the second gives zero ambient red.
        Engine.Click(sliders[0].rect.x + sliders[0].rect.width - 0.01f, sliders[0].rect.y + 1);
        Engine.Step();
        Engine.Click(sliders[1].rect.x, sliders[1].rect.y + 1);
        Engine.Step();
        Assert.Equal(1f, pause.GetSensMultiplier(), 2);
        Assert.Equal(0f, RenderSettings.ambientLight.r, 3);
        float before = Time.time;
        // Ten steps while paused must leave Time.time unchanged.
        Engine.Step(10);
        Assert.Equal(before, Time.time);
        // Pressing P again restores time scale 1, saves the sensitivity under mouseSensitivity and
        // hides the cursor.
        Input.SetKey(KeyCode.P, true);
        Engine.Step();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1f, PlayerPrefs.GetFloat("mouseSensitivity"), 2);
        Assert.True(player.GetComponent<ThirdPersonCamera>().controlLock);
        Assert.False(Screen.showCursor);
    }

    [Fact]
    public void PauseMenuButtonsRestartTheLevelOrGoToTheMenu()
    {
        PlayLevel1();
        // F is expected to switch to full screen.
        Input.SetKey(KeyCode.F, true);
        Engine.Step();
        Assert.True(Screen.fullScreen);
        Input.SetKey(KeyCode.P, true);
        Engine.Step(2);
        GUI.Item restart = Engine.Drawn.Single(i => i.text == "Restart Level");
        // Clicks land one unit inside the button's rectangle; 2.1 seconds later the old player
        // must be destroyed and the level reloaded with the new player locked by the intro, so
        // SkipIntro runs before pausing again.
        Engine.Click(restart.rect.x + 1, restart.rect.y + 1);
        Engine.Step();
        Input.SetKey(KeyCode.P, false);
        GameObject oldPlayer = GameObject.FindGameObjectWithTag("Player");
        Seconds(2.1f);
        Assert.False(oldPlayer);
        Assert.Equal("20_Level_1", Application.loadedLevelName);
        Assert.False(GameObject.FindGameObjectWithTag("Player").GetComponent<CameraOrientedCharacterController>().isControllable);
        SkipIntro();
        Input.SetKey(KeyCode.P, true);
        Engine.Step(2);
        GUI.Item menu = Engine.Drawn.Single(i => i.text == "Main Menu");
        // Main Menu is expected to load the initial menu within 2.1 seconds.
        Engine.Click(menu.rect.x + 1, menu.rect.y + 1);
        Engine.Step();
        Seconds(2.1f);
        Assert.Equal("10_InitialMenu", Application.loadedLevelName);
    }
}

public class LevelFlowTests : GameTest
{
    private static GameObject Kill()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        GameObject crusher = new GameObject("Crusher");
        // One unit above the player puts the player inside the trigger.
        crusher.transform.position = player.transform.position + Vector3.up;
        crusher.AddComponent<BoxCollider>().isTrigger = true;
        crusher.AddComponent<KillMachine>();
        // The wait covers death and reload before the new player is looked up.
        Seconds(7.5f);
        return GameObject.FindGameObjectWithTag("Player");
    }

    [Fact]
    public void AfterADeathTheReloadedLevelKeepsTheCheckpointAndTheCutsceneFlags()
    {
        PlayLevel1();
        RespawnManager manager = GameObject.FindGameObjectWithTag("RespawnManager").GetComponent<RespawnManager>();
        Assert.True(manager.introDone);
        // Standing at z 13.8 is expected to record a checkpoint at (0, 1, 14).
        GameObject.FindGameObjectWithTag("Player").transform.position = new Vector3(0, 0, 13.8f);
        Engine.Step(2);
        Assert.Equal(new Vector3(0, 1, 14), manager.currentPos);
        // Set before death so the check after reload shows the flag survives with the manager, of
        // which only one may exist.
        manager.witchCutSceneDone = true;
        GameObject player = Kill();
        Assert.Equal("20_Level_1", Application.loadedLevelName);
        Assert.Single(GameObject.FindGameObjectsWithTag("RespawnManager"));
        // Only x and z are compared; the height after respawn is not checked.
        Assert.Equal(new Vector3(0, 0, 14), new Vector3(player.transform.position.x, 0, player.transform.position.z));
        Assert.False(GameObject.Find("IntroCamera"));
        Assert.True(player.GetComponent<CameraOrientedCharacterController>().isControllable);
        Assert.True(player.GetComponentInChildren<Magnet>().InitiallyCharged);

        // A restart, unlike a death, is expected to clear the flags: right after the reload they
        // are not both set, and a step later the player is at the origin without control while
        // introDone is true again.
        manager.RestartLevel();
        Seconds(2.1f);
        Assert.False(manager.introDone && manager.witchCutSceneDone);
        player = GameObject.FindGameObjectWithTag("Player");
        Engine.Step();
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.False(player.GetComponent<CameraOrientedCharacterController>().isControllable);
        Assert.True(manager.introDone);
    }

    [Fact]
    public void LevelLoaderTakesControlAndLoadsItsLevel()
    {
        PlayLevel1();
        GameObject end = new GameObject("LevelEnd");
        end.transform.position = new Vector3(0, 1, 0);
        end.AddComponent<SphereCollider>().isTrigger = true;
        // The trigger sphere sits at the player, so on the next step the player loses control and
        // the menu loads within 2.1 seconds with introDone cleared.
        end.AddComponent<LevelLoader>().LevelName = "10_InitialMenu";
        Engine.Step();
        Assert.False(GameObject.FindGameObjectWithTag("Player").GetComponent<CameraOrientedCharacterController>().isControllable);
        Seconds(2.1f);
        Assert.Equal("10_InitialMenu", Application.loadedLevelName);
        Assert.False(GameObject.FindGameObjectWithTag("RespawnManager").GetComponent<RespawnManager>().introDone);
    }
}

public class WitchTests : GameTest
{
    private WitchCutScene cutscene;
    private GameObject witch, sister;

    private GameObject WitchScene()
    {
        return Level(() =>
        {
            GameObject scene = Scenes.Make("WitchScene", new Vector3(0, 1, 0), null, "Untagged", "Trigger");
            Scenes.Shape<BoxCollider>(scene, true);
            cutscene = scene.AddComponent<WitchCutScene>();
            Scenes.Fill(cutscene, null, 2f);
            cutscene.witchGrappingGirlAudio = new AudioClip("witchGrappingGirlAudio", 12);
            cutscene.witchZappingBoyAudio = new AudioClip("witchZappingBoyAudio", 12);
            cutscene.boyCloseUpAudio = new AudioClip("boyCloseUpAudio", 6);
            foreach (string path in new[] { "WitchScenePath", "WitchSuckPath" })
            {
                iTweenPath p = Scenes.Make(path, Vector3.zero).AddComponent<iTweenPath>();
                p.pathName = path;
                p.nodes.Add(new Vector3(6, 4, -6));
                p.nodes.Add(new Vector3(3, 3, -5));
            }
            witch = Scenes.Make("Witch", new Vector3(0, 0, 20), null, "Witch");
            witch.AddComponent<NavMeshAgent>();
            Scenes.Fill(witch.AddComponent<WitchStates>(), witch.AddComponent<Animation>());
            GameObject carried = Scenes.Make("CarriedGirl", new Vector3(0, 0, 8.5f), witch);
            Scenes.Make("carriedGirlPos", new Vector3(0, 1, 8.5f), carried);
            // The witch starts inactive; the cutscene test waits up to 8 seconds for it to appear.
            witch.active = false;
            sister = Scenes.Make("Sister", new Vector3(1, 0, -1), null, "Sister");
            sister.AddComponent<NavMeshAgent>();
            sister.AddComponent<AudioSource>();
            FemaleAI girl = sister.AddComponent<FemaleAI>();
            girl.talkClip = new AudioClip("girlTalk", 3);
            cutscene.Witch = witch.transform;
            cutscene.carriedGirl = carried.transform;
            cutscene.lightning = Scenes.Make("Lightning", new Vector3(0, 2, 8)).transform;
            cutscene.takeCansPos = Scenes.Make("TakeCans", new Vector3(0, 0, 3)).transform;
            cutscene.takeCansFemalePos = Scenes.Make("TakeCansFemale", new Vector3(1, 0, 3)).transform;
            cutscene.trolley = Scenes.Make("Trolley", new Vector3(0, 0, 5)).transform;
            cutscene.witchStandPos = Scenes.Make("WitchStand", new Vector3(0, 0, 8)).transform;
            foreach (string cam in new[] { "witchCam", "boyCam", "girlCam", "kidsCam" })
                typeof(WitchCutScene).GetField(cam).SetValue(cutscene, Scenes.Make(cam, new Vector3(2, 1.5f, 4)).transform);
        });
    }

    [Fact]
    public void TheWitchCutscenePlaysThroughAndHandsBackControlWithTheMagnetCharged()
    {
        GameObject player = WitchScene();
        sister.GetComponent<FemaleAI>().objectToFollow = player;
        CameraOrientedCharacterController boy = player.GetComponent<CameraOrientedCharacterController>();
        Engine.Step();
        Assert.False(boy.isControllable);
        Assert.False(player.GetComponent<ThirdPersonCamera>().isEnabled);
        // Each wait has its own timeout in seconds, and the stages must happen in this order:
        // witch active, furious animation, girl talking, sister gone, magnet charged, control
        // back.
        Until(() => witch.active, 8);
        Until(() => witch.animation["furiousAnimation"].enabled, 10);
        Until(() => Engine.Played.Contains("girlTalk"), 10);
        Until(() => !sister.active, 20);
        Assert.True(witch.transform.FindChild("CarriedGirl").gameObject.active);
        Until(() => player.GetComponentInChildren<Magnet>().InitiallyCharged, 25);
        Until(() => boy.isControllable, 15);
        Assert.True(boy.metWitch);
        Assert.False(witch.active);
        Assert.True(player.GetComponent<ThirdPersonCamera>().isEnabled);
        Assert.False(GameObject.Find("WitchScene"));
        // Expected order of the cutscene lines among played clips starting with witch or boy, plus
        // StartAudio; girlTalk and other clips are left out by the filter.
        string[] lines = { "StartAudio", "witchApproachingAudio", "witchCloseUpAudio", "boyCloseUpAudio", "witchGrappingGirlAudio",
            "witchGrappingGirlAudio2", "witchZappingBoyAudio", "witchWalkOffAudio" };
        Assert.Equal(lines, Engine.Played.Where(p => p.StartsWith("witch") || p.StartsWith("boy") || p == "StartAudio").ToArray());
        Engine.Step();
        // One step after the cutscene the narrator is expected to play girlDroppedCans.
        Assert.Equal("girlDroppedCans", GameObject.FindGameObjectWithTag("NarratorManager").audio.clip.name);
    }

    [Fact]
    public void ReturnSkipsTheWitchCutscene()
    {
        GameObject player = WitchScene();
        Seconds(3);
        // Return three seconds in must leave the same end state as playing through: control back,
        // witch met, magnet charged, sister gone, scene destroyed, and the player's NavMeshAgent
        // disabled.
        Input.SetKey(KeyCode.Return, true);
        Engine.Step();
        CameraOrientedCharacterController boy = player.GetComponent<CameraOrientedCharacterController>();
        Assert.True(boy.isControllable);
        Assert.True(boy.metWitch);
        Assert.True(player.GetComponentInChildren<Magnet>().InitiallyCharged);
        Assert.False(sister.active);
        Assert.False(GameObject.Find("WitchScene"));
        Assert.False(player.GetComponent<NavMeshAgent>().enabled);
    }
}
