// The host's part for the example and the tests: the game's scenes built in code from the game's
// own classes, as the engine would load them. Clips, sounds and textures are blank placeholders
// with names and lengths.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Each scene method builds its objects straight from the game's components and is registered with
/// Engine.AddScene under a level name.
/// </summary>
public static class Scenes
{
    /// <summary>The metrics server's address ("http://127.0.0.1:PORT/"); null leaves metrics out.</summary>
    public static string MetricsServer;

    /// <summary>
    /// These names are the ones Program waits for in Application.loadedLevelName.
    /// </summary>
    public static void Register()
    {
        Engine.AddScene("00_Logo", Logo);
        Engine.AddScene("10_InitialMenu", Menu);
        Engine.AddScene("20_Level_1", Level1);
    }

    /// <summary>
    /// The parent is set before the position, so position is in world space. The layer is looked up
    /// by its name.
    /// </summary>
    public static GameObject Make(string name, Vector3 position, GameObject parent = null, string tag = "Untagged", string layer = "Default")
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.position = position;
        go.tag = tag;
        go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    /// <summary>
    /// The collider is returned so callers can set its size or radius in the same expression.
    /// </summary>
    public static T Shape<T>(GameObject go, bool trigger) where T : Collider
    {
        T c = go.AddComponent<T>();
        c.isTrigger = trigger;
        return c;
    }

    public static Texture2D Blank(string name)
    {
        Texture2D t = new Texture2D(16, 16);
        t.name = name;
        return t;
    }

    /// <summary>Gives every empty clip, sound and texture field of a script a placeholder named after the field.</summary>
    public static void Fill(object script, Animation animation = null, float length = 1f)
    {
        // Only public fields are filled, and only those still null, so anything assigned before
        // Fill keeps its value.
        foreach (FieldInfo f in script.GetType().GetFields())
        {
            if (f.GetValue(script) != null) continue;
            if (f.FieldType == typeof(AnimationClip))
            {
                // The clip takes the field's name and is added to the Animation under that name,
                // so playing it by name finds it. Every filled clip loops.
                AnimationClip clip = new AnimationClip(f.Name, length) { wrapMode = WrapMode.Loop };
                f.SetValue(script, clip);
                if (animation != null) animation.AddClip(clip, clip.name);
            }
            else if (f.FieldType == typeof(AudioClip)) f.SetValue(script, new AudioClip(f.Name, length));
            else if (f.FieldType == typeof(Texture) || f.FieldType == typeof(Texture2D)) f.SetValue(script, Blank(f.Name));
        }
    }

    /// <summary>
    /// The "MainCamera" tag lets Camera.main find it. The Gui fade and an AudioSource sit on the
    /// same object.
    /// </summary>
    public static Camera MainCamera()
    {
        GameObject go = Make("Main Camera", new Vector3(0, 3, -6), null, "MainCamera");
        go.AddComponent<AudioSource>();
        go.AddComponent<Gui>();
        return go.AddComponent<Camera>();
    }

    public static void Logo()
    {
        MainCamera();
        SplashScreen splash = Make("Splash", Vector3.zero).AddComponent<SplashScreen>();
        Fill(splash);
        splash.loadMenu = true;
    }

    public static void Menu()
    {
        // The 2-second Play clip is the one Program waits on after Play is clicked.
        Animation cameraAnimation = MainCamera().gameObject.AddComponent<Animation>();
        cameraAnimation.AddClip(new AnimationClip("Play", 2f), "Play");
        GameObject menu = Make("Menu", Vector3.zero);
        GameObject cans = Make("Cans", Vector3.zero, menu);
        cans.AddComponent<AudioSource>();
        Animation cansAnimation = cans.AddComponent<Animation>();
        cansAnimation.AddClip(new AnimationClip("English", 1f), "English");
        cansAnimation.AddClip(new AnimationClip("Danish", 1f), "Danish");
        // language is true for English and Danish. AnimationOnMainCamera is each button's own
        // name; only the camera has a "Play" clip, and only Cans has "English" and "Danish".
        foreach (string name in new[] { "English", "Danish", "Play" })
        {
            GameObject button = Make(name + "Button", Vector3.zero, menu);
            // Each button's Highlight projector starts off. Program prints its enabled state after
            // OnMouseEnter.
            Make("Highlight", Vector3.zero, button).AddComponent<Projector>().enabled = false;
            ButtonTriggerAnimation trigger = button.AddComponent<ButtonTriggerAnimation>();
            trigger.language = name != "Play";
            trigger.AnimationOnMainCamera = name;
            trigger.cans = cans;
            trigger.menuSound = new AudioClip("click", 0.2f);
        }
        Play play = Make("Play", Vector3.zero).AddComponent<Play>();
        play.cans = cans;
        Fill(play);
    }

    public static void Level1()
    {
        MainCamera();
        Narrator();
        GameObject player = Player(Vector3.zero);
        // The spawn point and respawn manager are created as tagged objects; the respawn manager's
        // clips and sounds are filled with placeholders.
        Make("SpawnPoint", Vector3.zero, null, "SpawnPoint");
        GameObject respawn = Make("RespawnManager", Vector3.zero, null, "RespawnManager");
        respawn.AddComponent<AudioSource>();
        Fill(respawn.AddComponent<RespawnManager>());
        Intro();
        Make("Charger", Vector3.zero).AddComponent<SetInitiallyCharged>();
        // The can, checkpoint (z = 14) and switch (z = 20) lie on the straight path along z that
        // Program walks. The dog at (-25, 0, 30) is off it.
        Can(new Vector3(0, 0.2f, 6));
        Dog(new Vector3(-25, 0, 30), true);
        Switch(new Vector3(0, 0, 20), InterpretedMass.light);
        Shape<BoxCollider>(Make("CheckPoint", new Vector3(0, 1, 14)), true).gameObject.AddComponent<CheckPoint>();
        Shape<SphereCollider>(Make("HealthPack", new Vector3(2, 1, 14)), true).gameObject.AddComponent<HealthPack>();
        Pause pause = Make("PauseMenu", Vector3.zero).AddComponent<Pause>();
        Fill(pause);
        // The metrics objects exist only when a server address was given, and the tracker goes on
        // the player.
        if (MetricsServer != null)
        {
            GameObject metrics = Make("Metrics", Vector3.zero);
            Metrics m = metrics.AddComponent<Metrics>();
            m.ServerAdress = MetricsServer;
            metrics.AddComponent<MetricsGetNewSessionID>();
            player.AddComponent<MetricsTracker>();
        }
    }

    public static NarratorManager Narrator()
    {
        GameObject go = Make("Narrator", Vector3.zero, null, "NarratorManager");
        go.AddComponent<AudioSource>();
        Subs subs = go.AddComponent<Subs>();
        subs.style = new GUIStyle { fontSize = 30 };
        subs.textEng = new string[30];
        subs.text = new string[30];
        for (int i = 0; i < 30; i++)
        {
            subs.textEng[i] = "English line " + i;
            subs.text[i] = "Danish line " + i;
        }
        subs.textEng[2] = "A line long enough to be split in two on the screen, which it will be, because it is a very long line of narration indeed";
        return go.AddComponent<NarratorManager>();
    }

    public static void Intro()
    {
        iTweenPath path = Make("IntroPath", Vector3.zero).AddComponent<iTweenPath>();
        path.pathName = "IntroPath";
        // The camera path runs between two nodes, from (10, 8, -10) to (0, 5, -8).
        path.nodes = new List<Vector3> { new Vector3(10, 8, -10), new Vector3(0, 5, -8) };
        IntroCutScene intro = Make("IntroCamera", Vector3.zero).AddComponent<IntroCutScene>();
        // A length of 12 gives every intro clip and sound 12 seconds.
        Fill(intro, null, 12f);
    }

    /// <summary>The boy: controller, agent, health, camera, and the children Magnet (with its shockwave), Body and SoundPlayOneShot.</summary>
    public static GameObject Player(Vector3 position)
    {
        // The player is both tagged and layered "Player". The dog's playerLayerMask includes this
        // layer.
        GameObject player = Make("PlayerCharacter", position, null, "Player", "Player");
        CharacterController controller = Shape<CharacterController>(player, false);
        controller.center = new Vector3(0, 1, 0);
        controller.radius = 0.4f;
        // The agent is present but disabled.
        player.AddComponent<NavMeshAgent>().enabled = false;
        player.AddComponent<AudioSource>();
        player.AddComponent<Health4Player>().Max = 10;
        GameObject gfx = Make("gfx", position, player);
        CameraOrientedCharacterController boy = player.AddComponent<CameraOrientedCharacterController>();
        boy.gfx = gfx;
        // spineIdle is the same transform as spine, one unit above the player.
        boy.spine = Make("spine", position + Vector3.up, gfx).transform;
        boy.spineIdle = boy.spine;
        Animation animation = gfx.AddComponent<Animation>();
        // Fill adds the controller's clips to the gfx Animation. The victory dance clip is added
        // afterwards under its exact name, spelling included.
        Fill(boy, animation);
        animation.AddClip(new AnimationClip("Boy and Girl voctory dance", 2f), "Boy and Girl voctory dance");
        boy.DeathByMetalEffect = Effect("DeathByMetal");
        boy.DeathByDogEffect = Effect("DeathByDog");
        boy.DeathByMachineEffect = Effect("DeathByMachine");
        boy.DeathByFenceEffect = Effect("DeathByFence");
        player.AddComponent<ThirdPersonCamera>();
        // This is a separate Body-layer sphere of radius 0.6, one unit up, which the dog's mask
        // also covers.
        Shape<SphereCollider>(Make("Body", position + Vector3.up, player, "Untagged", "Body"), false).radius = 0.6f;
        Make("SoundPlayOneShot", position, player).AddComponent<AudioSource>();

        GameObject magnetObject = Make("Magnet", position + Vector3.up, player);
        Shape<SphereCollider>(magnetObject, true);
        Magnet magnet = magnetObject.AddComponent<Magnet>();
        Fill(magnet);
        magnet.sparks = Make("Sparks", position + Vector3.up, magnetObject).transform;
        // The eye materials have a null shader and carry only a name.
        magnet.normalEyes = new Material((Shader)null) { name = "normalEyes" };
        magnet.magEyes = new Material((Shader)null) { name = "magEyes" };
        magnet.eyeRenderers.Add(Make("Eyes", position + Vector3.up * 1.6f, magnetObject).AddComponent<MeshRenderer>());
        GameObject wave = Make("ShockWave", position + Vector3.up, magnetObject);
        ShockWave shockWave = wave.AddComponent<ShockWave>();
        shockWave.outerWave = Make("Outer", position, wave).transform;
        shockWave.outerWave.gameObject.AddComponent<MeshRenderer>();
        shockWave.innerWave = Make("Inner", position, wave).transform;
        // The inner wave starts at 0.6 scale, inside the outer wave.
        shockWave.innerWave.localScale = Vector3.one * 0.6f;
        shockWave.innerWave.gameObject.AddComponent<MeshRenderer>();
        return player;
    }

    private static GameObject Effect(string name)
    {
        // Each death effect is an Engine prefab given a DeathEffect component.
        GameObject prefab = Engine.Prefab(name);
        prefab.AddComponent<DeathEffect>();
        return prefab;
    }

    /// <summary>A light soda can on the Metal layer.</summary>
    public static Metal Can(Vector3 position)
    {
        // The Metal layer is what CraneMagnet.HoldMetal selects rigidbodies by.
        GameObject can = Make("Soda_Can", position, null, "Untagged", "Metal");
        can.AddComponent<Rigidbody>();
        Shape<SphereCollider>(can, false).radius = 0.2f;
        Metal metal = can.AddComponent<Metal>();
        metal.requiredMass = InterpretedMass.light;
        metal.radius = 0.2f;
        metal.glow = Make("Glow", position, can).transform;
        // The glow starts fully transparent (alpha 0).
        metal.glow.gameObject.AddComponent<MeshRenderer>().material.color = new Color(1, 1, 1, 0);
        return metal;
    }

    /// <summary>A guard dog, chained to a pole 10 units long or free.</summary>
    public static DogAI Dog(Vector3 position, bool chained)
    {
        GameObject dog = Make("Dog", position, null, "Dog");
        // The dog faces -z, back toward the player's side of the level.
        dog.transform.forward = -Vector3.forward;
        dog.AddComponent<NavMeshAgent>();
        dog.AddComponent<AudioSource>();
        dog.AddComponent<Health4Dog>().Max = 5;
        Shape<SphereCollider>(dog, true).radius = 0.6f;
        Animation animation = dog.AddComponent<Animation>();
        DogAI ai = dog.AddComponent<DogAI>();
        Fill(ai, animation);
        // Fill on the line above has already given attackAnimation a clip, so the bite event at
        // 0.5 s, calling AttackHitting, has a clip to go on.
        AnimationEvent bite = new AnimationEvent { time = 0.5f, functionName = "AttackHitting" };
        ai.attackAnimation.AddEvent(bite);
        // The mask has one bit per layer. For example, layers 8 and 9 would give 256 | 512 = 768.
        ai.playerLayerMask = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Body"));
        if (chained)
        {
            // The chain root sits 2 units in front of the dog, with one ChainLink child on the
            // Chain layer. Its transform is the dog's pole.
            GameObject chain = Make("DogChain", position + Vector3.forward * 2);
            chain.AddComponent<Chain>();
            Shape<BoxCollider>(Make("Link", chain.transform.position, chain, "Untagged", "Chain"), false).gameObject.AddComponent<ChainLink>();
            ai.pole = chain.transform;
        }
        return ai;
    }

    /// <summary>A floor switch that turns a gate object on.</summary>
    public static FloorSwitch Switch(Vector3 position, InterpretedMass requiredMass)
    {
        GameObject plate = Make("FloorSwitch", position);
        // The switch plate is a 2 × 1 × 2 trigger box.
        Shape<BoxCollider>(plate, true).size = new Vector3(2, 1, 2);
        FloorSwitch floorSwitch = plate.AddComponent<FloorSwitch>();
        floorSwitch.requiredMass = requiredMass;
        floorSwitch.waitTime = 3;
        SwitchReceiverGameObjectOnOff receiver = Make("GateReceiver", position).AddComponent<SwitchReceiverGameObjectOnOff>();
        receiver.fs = floorSwitch;
        // The gate is a plain object 3 units beyond the plate; the receiver turns it on and off.
        receiver.obj = Make("Gate", position + Vector3.forward * 3);
        return floorSwitch;
    }
}
