/*
 * Exercises the game's sound components inside a built test level: each test creates objects and
 * audio sources in the setup lambda given to Level, advances play with Seconds, Engine.Step or
 * Until, then checks clip names, volumes, playing state and the Engine.Played record. The private
 * helpers build the arrays the components read, naming each clip as a prefix plus its index, so a
 * test can tell which entry was chosen from the name alone. RandomSound attaches a two-clip
 * SoundRandomScript next to a SoundPriorityScript.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests : GameTest
{
    /// <summary>
    /// Builds count clips named name0, name1 and so on, each one unit long; Clips("dog", 14) gives
    /// dog0 through dog13, so an index can be read back from a playing clip's name.
    /// </summary>
    private static AudioClip[] Clips(string name, int count)
    {
        return Enumerable.Range(0, count).Select(i => new AudioClip(name + i, 1f)).ToArray();
    }
    private static float[] Ones(int count) { return Enumerable.Repeat(1f, count).ToArray(); }
    /// <summary>
    /// All sources go on the same object and come back in the order they were added, so audios[0]
    /// is the first one added.
    /// </summary>
    private static AudioSource[] Sources(GameObject go, int count)
    {
        return Enumerable.Range(0, count).Select(i => go.AddComponent<AudioSource>()).ToArray();
    }

    private static SoundRandomScript RandomSound(GameObject go, string name)
    {
        // Adds the priority component only when the object lacks one, so calling this on an object
        // that already has one leaves a single SoundPriorityScript.
        if (go.GetComponent<SoundPriorityScript>() == null) go.AddComponent<SoundPriorityScript>();
        SoundRandomScript s = go.AddComponent<SoundRandomScript>();
        s.sounds = Clips(name, 2);
        s.audios = Sources(go, 2);
        s.volumes = new[] { 0.5f, 0.5f };
        s.pitchs = Ones(2);
        // The second clip is delayed by 0.5, which the schedule test relies on: shake1 is absent
        // after the first step and present after 0.6 more seconds.
        s.delays = new[] { 0f, 0.5f };
        return s;
    }

    [Fact]
    public void DronesCrossFadeByTheMagnetsChargeAndTheCranesRange()
    {
        Drone0 drone = null;
        Drone1 craneDrone = null;
        GameObject player = Level(() =>
        {
            // The player's magnet starts charged; clearing that flag at the end of the test is
            // expected to empty the drone's first source.
            Scenes.Make("Charger", Vector3.zero).AddComponent<SetInitiallyCharged>();
            GameObject d0 = Scenes.Make("Drone0", Vector3.zero);
            d0.AddComponent<SoundPriorityScript>();
            drone = d0.AddComponent<Drone0>();
            // Eight clips, because the checks below read indices 0, 1 and 6 by name.
            drone.sounds = Clips("drone", 8);
            drone.audios = Sources(d0, 2);
            // The crane sits 30 units along z and 3 up; moving the player to z 29 later switches
            // the crane drone's first source from crane1 to crane0.
            GameObject d1 = Scenes.Make("Crane", new Vector3(0, 3, 30));
            d1.AddComponent<SoundPriorityScript>();
            d1.AddComponent<CraneMagnet>();
            craneDrone = d1.AddComponent<Drone1>();
            craneDrone.sounds = Clips("crane", 2);
            craneDrone.audios = Sources(d1, 2);
        });
        Seconds(1);
        Assert.Equal("drone0", drone.audios[0].clip.name);
        Assert.Equal("drone1", drone.audios[1].clip.name);
        // Part way through the crossfade the second source is near half volume; 2.5 seconds later
        // source 0 has risen above 0.5 and source 1 has fallen below it.
        Assert.InRange(drone.audios[1].volume, 0.4f, 0.6f);
        Assert.True(drone.audios[1].isPlaying);
        Seconds(2.5f);
        Assert.True(drone.audios[0].volume > 0.5f);
        Assert.True(drone.audios[1].volume < 0.5f);
        Assert.Equal("crane1", craneDrone.audios[0].clip.name);
        player.transform.position = new Vector3(0, 0, 29);
        Seconds(0.1f);
        Assert.Equal("crane0", craneDrone.audios[0].clip.name);
        // Holding Explode for a second is expected to switch the first drone source to drone6.
        Hold("Explode", true);
        Seconds(1);
        Assert.Equal("drone6", drone.audios[0].clip.name);
        player.GetComponentInChildren<Magnet>().InitiallyCharged = false;
        Engine.Step();
        Assert.Null(drone.audios[0].clip);
    }

    [Fact]
    public void RandomSoundsPlayOnTheirScheduleDuckedByHigherPriorityAndFaded()
    {
        SoundRandomScript shake = null;
        SoundPriorityScript narrator = null;
        SoundFader fader = null;
        Level(() =>
        {
            shake = RandomSound(Scenes.Make("Shake", Vector3.zero), "shake");
            narrator = Scenes.Make("Loud", Vector3.zero).AddComponent<SoundPriorityScript>();
            // Priority 5 on this object is what ducks the lower-priority shake sound once it
            // registers a sound.
            narrator.priority = 5;
            GameObject ambience = Scenes.Make("Ambience", Vector3.zero);
            RandomSound(ambience, "wind");
            fader = ambience.AddComponent<SoundFader>();
            fader.source1 = fader.current = ambience.audio;
            fader.source2 = ambience.audio;
        });
        Engine.Step();
        Assert.Contains("shake0", Engine.Played);
        Assert.DoesNotContain("shake1", Engine.Played);
        Seconds(0.6f);
        Assert.Contains("shake1", Engine.Played);
        float loud = shake.audios[0].volume;
        narrator.RegisterSound(3);
        Engine.Step();
        // The expected ducked volume is the volume before ducking times lowPriorityVolume, a
        // factor read from the narrator's own priority component, checked to three places.
        Assert.Equal(loud * narrator.GetComponent<SoundPriorityScript>().lowPriorityVolume, shake.audios[0].volume, 3);
        SoundRandomScript wind = fader.GetComponent<SoundRandomScript>();
        // The fader is expected to hold the wind's master volume between 0.6 and 0.7 at this
        // point.
        Assert.InRange(wind.volumeMaster, 0.6f, 0.7f);
    }

    [Fact]
    public void EventSoundsPlayWhenTheirEventsHappen()
    {
        GameObject crane = null, cans = null, container = null, arm = null;
        DogSounds dog = null;
        soundHurtJumpBreathe voice = null;
        GameObject sparks = Engine.Prefab("Sparks");
        GameObject player = Level(() =>
        {
            Scenes.Make("Charger", Vector3.zero).AddComponent<SetInitiallyCharged>();
            crane = Scenes.Make("CraneArm", Vector3.zero);
            // Setting this clip's speed to zero later is expected to disable the crane's random
            // sound within one step.
            crane.AddComponent<Animation>().AddClip(new AnimationClip("Crane1", 5), "Crane1");
            RandomSound(crane, "crane");
            crane.AddComponent<CraneSound>();
            cans = Scenes.Make("CanBin", new Vector3(30, 0.5f, 30));
            Scenes.Shape<BoxCollider>(cans, true);
            // The clatter starts disabled; the can dropped just below falls into the bin's trigger
            // and enables it, and it is expected to be off again 0.6 seconds later.
            RandomSound(cans, "clatter").enabled = false;
            cans.AddComponent<FallingCansSound>().audios = cans.audio;
            Scenes.Can(new Vector3(30, 4, 30));
            container = Scenes.Make("Container", new Vector3(-30, 0.5f, 30));
            Scenes.Shape<BoxCollider>(container, true);
            container.AddComponent<AudioSource>();
            container.AddComponent<SoundNonLoopRandomScript>().sounds = Clips("bang", 1);
            // The two cans dropped on the container are expected to play bang0 and parent a Sparks
            // clone that is gone three seconds later.
            container.AddComponent<ContainerSound>().prefab = sparks;
            Scenes.Can(new Vector3(-30, 4, 30));
            Scenes.Can(new Vector3(-30, 5, 30));
            GameObject d = Scenes.Make("DogVoice", Vector3.zero);
            d.AddComponent<SoundPriorityScript>();
            dog = d.AddComponent<DogSounds>();
            dog.audio = d.AddComponent<AudioSource>();
            dog.sounds = Clips("dog", 14);
            // Volumes of i/20 make each dog clip's expected volume recoverable from its index: if
            // dog3 plays, the check expects PrioritizedVolume * 3 / 20.
            dog.volumes = Enumerable.Range(0, 14).Select(i => i / 20f).ToArray();
            dog.volumeMin = dog.volumeMax = 0;
            dog.pitchs = Ones(14);
            GameObject v = Scenes.Make("Voice", Vector3.zero);
            v.AddComponent<SoundPriorityScript>();
            voice = v.AddComponent<soundHurtJumpBreathe>();
            voice.audio = v.AddComponent<AudioSource>();
            voice.soundsHurt = Clips("hurt", 1);
            voice.soundsJump = Clips("jump", 1);
            voice.soundsBreathe = Clips("breathe", 1);
            voice.volumesHurt = voice.volumesJump = voice.volumesBreathe = voice.pitchs = Ones(1);
            arm = Scenes.Make("Arm", Vector3.zero);
            arm.AddComponent<SoundPriorityScript>();
            compressingArmScript stump = arm.AddComponent<compressingArmScript>();
            stump.audio = arm.AddComponent<AudioSource>();
            stump.sounds = Clips("stump", 1);
            stump.volumes = stump.pitchs = Ones(1);
        });
        Assert.True(crane.GetComponent<SoundRandomScript>().enabled);
        crane.animation["Crane1"].speed = 0;
        Engine.Step();
        Assert.False(crane.GetComponent<SoundRandomScript>().enabled);
        Until(() => cans.GetComponent<SoundRandomScript>().enabled, 2);
        Seconds(0.6f);
        Assert.False(cans.GetComponent<SoundRandomScript>().enabled);
        Assert.Contains("bang0", Engine.Played);
        Assert.NotNull(container.transform.FindChild("Sparks(Clone)"));
        Seconds(3);
        Assert.Null(container.transform.FindChild("Sparks(Clone)"));
        dog.gameObject.SendMessage("PlayBark", SendMessageOptions.RequireReceiver);
        // PlayBark is expected to choose only between the first two clips.
        Assert.True(dog.audio.clip.name == "dog0" || dog.audio.clip.name == "dog1");
        Assert.True(dog.audio.isPlaying);
        Engine.Step();
        Assert.Equal(dog.GetComponent<SoundPriorityScript>().PrioritizedVolume * System.Array.IndexOf(dog.sounds, dog.audio.clip) / 20f, dog.audio.volume, 3);
        arm.SendMessage("PlayStump", SendMessageOptions.RequireReceiver);
        Assert.Contains("stump0", Engine.Played);
        voice.gameObject.SendMessage("PlaySoundHurt", SendMessageOptions.RequireReceiver);
        Assert.Contains("hurt0", Engine.Played);
        Seconds(1.1f);
        // After the hurt sound and 1.1 seconds, a discharge power of 22 on the player's magnet is
        // expected to play breathe0 within one step.
        player.GetComponentInChildren<Magnet>().currentDischargePower = 22;
        Engine.Step();
        Assert.Contains("breathe0", Engine.Played);
    }
}
