/*
 * Drives floor switches and the machines they control, crane magnets, thrown metal, spawners, the
 * lightning debug screen and camera cull distances through short simulated runs. Each test builds
 * its objects in the Level setup lambda, usually makes the player walk by setting the Vertical
 * axis, then checks animations, component flags, positions and played or drawn items. Anim adds an
 * Animation with one-second clips under the given names, so each receiver can be told apart by
 * which clip is playing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests : GameTest
{
    [Fact]
    public void FloorSwitchTurnsItsObjectOnAndOffAfterWaitTime()
    {
        FloorSwitch plate = null;
        GameObject player = Level(() => plate = Scenes.Switch(new Vector3(0, 0, 4), InterpretedMass.light));
        // The switch is expected to come with a SwitchReceiverGameObjectOnOff; if none is found
        // the pattern match leaves gate null.
        GameObject gate = Object.FindObjectOfType(typeof(SwitchReceiverGameObjectOnOff)) is SwitchReceiverGameObjectOnOff r ? r.obj : null;
        Assert.False(gate.active);
        Input.SetAxis("Vertical", 1);
        // The gate opens once the walking player reaches the plate at z 4 and must stay open while
        // the player stands on it again for waitTime.
        Until(() => gate.active, 3);
        Until(() => player.transform.position.z > 6, 3);
        Input.SetAxis("Vertical", 0);
        Seconds(1);
        player.transform.position = new Vector3(0, 0, 4);
        Seconds(plate.waitTime);
        Assert.True(gate.active);
        // After stepping off, the gate must still be open after waitTime minus 0.5 and closed one
        // second later, so it closes somewhere between those two times.
        player.transform.position = new Vector3(0, 0, 8);
        Seconds(plate.waitTime - 0.5f);
        Assert.True(gate.active);
        Seconds(1);
        Assert.False(gate.active);
    }
}

public class MachineTests : GameTest
{
    private static Animation Anim(GameObject go, params string[] clips)
    {
        Animation a = go.AddComponent<Animation>();
        // Each clip is registered under its own name, so anim[c] finds it.
        foreach (string c in clips) a.AddClip(new AnimationClip(c, 1f), c);
        return a;
    }

    [Fact]
    public void FloorSwitchDrivesEveryKindOfReceiver()
    {
        FloorSwitch plate = null;
        Animation opened = null, closed = null, conveyor = null, press = null, factory = null;
        Projector lamp = null;
        CraneMagnet crane = null;
        GameObject canPrefab = Engine.Prefab("CanPrefab");
        GameObject player = Level(() =>
        {
            plate = Scenes.Switch(new Vector3(0, 0, 3), InterpretedMass.light);
            SwitchReceiverAnimation doors = Scenes.Make("Doors", Vector3.zero).AddComponent<SwitchReceiverAnimation>();
            doors.fs = plate;
            doors.on = opened = Anim(Scenes.Make("DoorOpen", Vector3.zero), "Open");
            doors.off = closed = Anim(Scenes.Make("DoorClose", Vector3.zero), "Close");
            GameObject belt = Scenes.Make("Belt", Vector3.zero);
            conveyor = Anim(belt, "Belt");
            SwitchReceiverAnimationSpeed speed = belt.AddComponent<SwitchReceiverAnimationSpeed>();
            speed.fs = plate;
            speed.anim = conveyor;
            GameObject light = Scenes.Make("Lamp", Vector3.zero);
            lamp = light.AddComponent<Projector>();
            SwitchReceiverScriptOnOff script = light.AddComponent<SwitchReceiverScriptOnOff>();
            script.fs = plate;
            script.script = lamp;
            GameObject craneObject = Scenes.Make("Crane", new Vector3(30, 5, 30));
            crane = craneObject.AddComponent<CraneMagnet>();
            craneObject.AddComponent<SwitchReceiverMagnetOnOff>().fs = plate;
            CompressingArmArray arms = Scenes.Make("Arms", Vector3.zero).AddComponent<CompressingArmArray>();
            arms.fs = plate;
            press = Anim(Scenes.Make("Arm", Vector3.zero), "Press");
            arms.compressingArms = new[] { press };
            arms.delays = new[] { 1f };
            GameObject producer = Scenes.Make("Producer", Vector3.zero);
            factory = Anim(producer, "Produce");
            // Events at 0.2, 0.6 and 0.9 of the one-second clip: at 0.3 seconds three kinematic
            // cans exist, by 0.8 they are released and no longer kinematic, and by 1.1 the factory
            // has stopped and the press is playing.
            factory["Produce"].clip.AddEvent(new AnimationEvent { time = 0.2f, functionName = "ProduceCans" });
            factory["Produce"].clip.AddEvent(new AnimationEvent { time = 0.6f, functionName = "ReleaseCans" });
            factory["Produce"].clip.AddEvent(new AnimationEvent { time = 0.9f, functionName = "StopSequence" });
            CanProducer cans = producer.AddComponent<CanProducer>();
            cans.fs = plate;
            cans.magnet = crane;
            cans.pieces = new[] { canPrefab };
            cans.numberOfPieces = 3;
        });
        // The prefab gets its rigidbody, collider and Metal layer after Level returns but before
        // the plate is pressed, so every clone has them.
        canPrefab.AddComponent<Rigidbody>();
        canPrefab.AddComponent<SphereCollider>();
        canPrefab.layer = LayerMask.NameToLayer("Metal");
        // Before the plate is pressed the belt runs backwards at speed -1 and the lamp is off;
        // both flip once the doors start opening.
        Assert.Equal(-1f, conveyor["Belt"].speed);
        Assert.False(lamp.enabled);
        Input.SetAxis("Vertical", 1);
        Until(() => opened.isPlaying, 2);
        Input.SetAxis("Vertical", 0);
        Assert.Equal(1f, conveyor["Belt"].speed);
        Assert.True(lamp.enabled);
        Assert.True(factory.isPlaying);
        Assert.False(press.isPlaying);
        Seconds(0.3f);
        GameObject[] made = Object.FindObjectsOfType(typeof(Rigidbody)).Select(r => ((Rigidbody)r).gameObject).Where(g => g.name == "CanPrefab(Clone)").ToArray();
        Assert.Equal(3, made.Length);
        Assert.All(made, g => Assert.True(g.rigidbody.isKinematic));
        Seconds(0.5f);
        Assert.All(made, g => Assert.False(g.rigidbody.isKinematic));
        Seconds(0.3f);
        Assert.False(factory.isPlaying);
        Assert.True(press.isPlaying);
        // Leaving the plate for waitTime plus 0.1 returns every receiver to its off state: doors
        // closing, belt at -1, lamp off.
        player.transform.position = new Vector3(0, 0, -5);
        Seconds(plate.waitTime + 0.1f);
        Assert.True(closed.isPlaying);
        Assert.Equal(-1f, conveyor["Belt"].speed);
        Assert.False(lamp.enabled);
    }

    [Fact]
    public void ChargedCraneMagnetHoldsCansAndPullsThePlayerUntilDischarged()
    {
        CraneMagnet crane = null;
        Metal can = null;
        GameObject player = Level(() =>
        {
            crane = Scenes.Make("Crane", new Vector3(0, 4, 2)).AddComponent<CraneMagnet>();
            can = Scenes.Can(new Vector3(1, 3.5f, 2));
            // Gravity is off during setup so the can stays next to the magnet; it is turned back
            // on right after Charge so the hold is tested against falling.
            can.rigidbody.useGravity = false;
        });
        CameraOrientedCharacterController boy = player.GetComponent<CameraOrientedCharacterController>();
        Engine.Step();
        Assert.True(crane.inRange);
        crane.Charge();
        can.rigidbody.useGravity = true;
        Seconds(1);
        // Held near its start height of 3.5, while the player is lifted above 1 in the SuckedUp
        // state.
        Assert.InRange(can.transform.position.y, 3.4f, 3.6f);
        Assert.True(boy.isMagnetized);
        Assert.True(player.transform.position.y > 1);
        Assert.True(boy._state.isState(CharacterState.SuckedUp));
        // After Discharge both the can and the player must drop: the can below 1 and the player
        // below 0.1 within one second.
        crane.Discharge();
        Seconds(1);
        Assert.False(boy.isMagnetized);
        Assert.True(can.transform.position.y < 1);
        Assert.True(player.transform.position.y < 0.1f);
    }

    [Fact]
    public void ThrownMetalBreaksGlassAndDefeatsTheWitch()
    {
        GameObject glass = null, witch = null;
        Metal can = null, other = null;
        GameObject player = Level(() =>
        {
            glass = Scenes.Make("Glass", new Vector3(5, 1, 5));
            Scenes.Shape<BoxCollider>(glass, true);
            // Max of 1, so a single hit from the falling can is expected to destroy the glass.
            glass.AddComponent<Health4Objects>().Max = 1;
            witch = Scenes.Make("Witch", new Vector3(-5, 1, 5), null, "Witch");
            Scenes.Shape<BoxCollider>(witch, true);
            Scenes.Make("WitchEndScene", Vector3.zero).AddComponent<WitchEndScene>();
            can = Scenes.Can(new Vector3(5, 8, 5));
            other = Scenes.Can(new Vector3(-5, 8, 5));
        });
        // Both cans are switched to AlmostMetal after setup and dropped from height 8 onto the
        // glass and the witch; 1.5 seconds later the glass must be destroyed, the witch inactive
        // and the player in VictoryDance.
        can.gameObject.layer = other.gameObject.layer = LayerMask.NameToLayer("AlmostMetal");
        Seconds(1.5f);
        Assert.False(glass);
        Assert.False(witch.active);
        Assert.True(player.GetComponent<CameraOrientedCharacterController>()._state.isState(CharacterState.VictoryDance));
    }

    [Fact]
    public void GravityActivatorLetsTheContainerFallWhenThePlayerEnters()
    {
        Rigidbody box = null;
        Level(() =>
        {
            GameObject activator = Scenes.Make("FallingContainerActivator", new Vector3(0, 1, 3));
            Scenes.Shape<BoxCollider>(activator, true);
            GameObject container = Scenes.Make("Container", new Vector3(20, 6, 20));
            box = container.AddComponent<Rigidbody>();
            box.isKinematic = true;
            activator.AddComponent<GravityActivator>().container = container;
        });
        Seconds(0.5f);
        // The kinematic container holds exactly 6 until the player walks into the activator at z
        // 3, then falls below 5 within a second.
        Assert.Equal(6f, box.position.y);
        Input.SetAxis("Vertical", 1);
        Seconds(1);
        Assert.True(box.position.y < 5);
    }

    [Fact]
    public void SpawnerAndSoundPrefabAndFengerMakeTheirObjects()
    {
        GameObject prop = Engine.Prefab("Prop");
        prop.AddComponent<Metal>();
        GameObject wave = Engine.Prefab("Wave");
        GameObject holder = null, cheat = null;
        GameObject player = Level(() =>
        {
            ObjectSpawner spawner = Scenes.Make("Spawner", new Vector3(10, 5, 10)).AddComponent<ObjectSpawner>();
            spawner.GameObjects = new[] { prop };
            // At two per second the test expects three props after 1.1 seconds, each with Metal
            // disabled and with a rigidbody and collider.
            spawner.ObjectsPerSecond = 2;
            holder = Scenes.Make("Holder", new Vector3(-10, 0, 0));
            holder.AddComponent<SoundPrefabControl>().prefab = wave;
            cheat = Scenes.Make("Cheat", Vector3.zero);
            cheat.AddComponent<fenger>().prefab = wave;
        });
        Seconds(1.1f);
        GameObject[] props = Object.FindObjectsOfType(typeof(Metal)).Select(m => ((Metal)m).gameObject).ToArray();
        Assert.Equal(3, props.Length);
        Assert.All(props, p => { Assert.False(p.GetComponent<Metal>().enabled); Assert.NotNull(p.rigidbody); Assert.NotNull(p.collider); });
        Assert.Equal("Wave(Clone)", holder.transform.FindChild("Wave(Clone)").name);
        // Holding F, E, N and G together makes the cheat object parent a Wave clone; holding W and
        // then releasing the letters removes it.
        foreach (KeyCode k in new[] { KeyCode.F, KeyCode.E, KeyCode.N, KeyCode.G }) Input.SetKey(k, true);
        Engine.Step();
        Assert.NotNull(cheat.transform.FindChild("Wave(Clone)"));
        Input.SetKey(KeyCode.W, true);
        Engine.Step();
        foreach (KeyCode k in new[] { KeyCode.F, KeyCode.E, KeyCode.N, KeyCode.G }) Input.SetKey(k, false);
        Engine.Step();
        Assert.Null(cheat.transform.FindChild("Wave(Clone)"));
    }

    [Fact]
    public void LightningManagerSelectsAnArcAndItsSlidersSetItsModifiers()
    {
        LightningSettings first = null, second = null;
        Level(() =>
        {
            first = Scenes.Make("Arc0", Vector3.zero).AddComponent<LightningSettings>();
            second = Scenes.Make("Arc1", Vector3.zero).AddComponent<LightningSettings>();
            Scenes.Make("Lightning", Vector3.zero).AddComponent<LightningManager>();
        });
        Engine.Step();
        GUI.Item arc1 = Engine.Drawn.Single(i => i.text == "Arc 1");
        // Clicking Arc 1 selects the second arc, so the amplitude slider that follows changes only
        // second.
        Engine.Click(arc1.rect.x + 5, arc1.rect.y + 5);
        Engine.Step();
        GUI.Item amplitude = Engine.Drawn.First(i => i.kind == "slider");
        // Clicking at the right end of the slider is expected to set amplitude 5, while first
        // keeps 1; the label reflecting it appears on the next step.
        Engine.Click(amplitude.rect.x + amplitude.rect.width - 0.01f, amplitude.rect.y + 5);
        Engine.Step();
        Assert.Equal(5f, second.amplitude, 1);
        Assert.Equal(1f, first.amplitude);
        Engine.Step();
        Assert.Contains(Engine.Drawn, i => i.text == "Amplitude: 5.00");
    }

    [Fact]
    public void LayerOcclusionSetsTheCameraCullDistancesByLayer()
    {
        Level(() => Scenes.Make("Occlusion", Vector3.zero).AddComponent<MainCameraLayerOcclusion>());
        // Layer 0 gets 30, Metal 42, SkyObjects 200 and Player 500, with spherical culling on.
        float[] d = Camera.main.layerCullDistances;
        Assert.Equal(30f, d[0]);
        Assert.Equal(42f, d[LayerMask.NameToLayer("Metal")]);
        Assert.Equal(200f, d[LayerMask.NameToLayer("SkyObjects")]);
        Assert.Equal(500f, d[LayerMask.NameToLayer("Player")]);
        Assert.True(Camera.main.layerCullSpherical);
    }
}
