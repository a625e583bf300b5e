/*
 * Tests the player's death, damage, healing, checkpoints and death zones, each on a scene from
 * GameTest's Level helper. The Level helper adds a camera, the narrator and the boy at the origin,
 * and steps one frame. Each test adds its own objects through the extras callback. It then moves
 * game time on with Engine.Step, Seconds or Until. Finally it checks the controller's state
 * machine, animations, health components and the engine's records of played clips and drawn items.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HealthTests : GameTest
{
    /// <summary>
    /// Makes a named object at the position, adds a box collider through Shape with its flag set to
    /// true, then adds the behaviour T; the pit in the last test passes false instead.
    /// </summary>
    private static GameObject Trigger<T>(string name, Vector3 position) where T : MonoBehaviour
    {
        GameObject go = Scenes.Make(name, position);
        Scenes.Shape<BoxCollider>(go, true);
        go.AddComponent<T>();
        return go;
    }

    [Fact]
    public void KillMachineKillsOnceThenThePlayerRespawnsAtTheCheckpointWithAFade()
    {
        GameObject machine = null;
        // The crusher sits one unit up and half a unit in front of the boy at the origin, so the
        // very next step is enough to kill him.
        GameObject player = Level(() => machine = Trigger<KillMachine>("Crusher", new Vector3(0, 1, 0.5f)));
        CameraOrientedCharacterController boy = player.GetComponent<CameraOrientedCharacterController>();
        // Setting the checkpoint before the death lets the respawn spot be checked against (5, 0,
        // 5) at the end.
        boy.lastCheckPoint = new Vector3(5, 0, 5);
        Engine.Step();
        Assert.False(boy.IsAlive);
        Assert.True(boy._state.isState(CharacterState.Dieing));
        Assert.True(boy.gfx.GetComponent<Animation>()["deathAnimation"].enabled);
        DeathEffect effect = player.GetComponentInChildren<DeathEffect>();
        Assert.Equal("DeathByMachine(Clone)", effect.name);
        Assert.Same(machine, effect.CauseOfDeath);
        // Timeline from the kill: a death clip by one second, the Died state by 3.1 s, a
        // near-opaque "Fade" draw by 5 s, and the boy alive again 0.2 s after that.
        Seconds(1);
        // Either of the two clip names is accepted as the death sound.
        Assert.True(Engine.Played.Contains("DeadByKillMachine") || Engine.Played.Contains("DeathTheme"));
        Seconds(2.1f);
        Assert.True(boy._state.isState(CharacterState.Died));
        Seconds(1.9f);
        Assert.Contains(Engine.Drawn, i => i.text == "Fade" && i.color.a > 0.9f);
        // The machine is switched off before the respawn; only x and z of the new position are
        // compared, so the height the boy lands at does not matter.
        machine.SetActiveRecursively(false);
        Seconds(0.2f);
        Assert.True(boy.IsAlive);
        Assert.Equal(new Vector3(5, 0, 5), new Vector3(player.transform.position.x, 0, player.transform.position.z));
        Assert.Contains("RespawnTheme", Engine.Played);
    }

    [Fact]
    public void ADogKillFromTheFrontPlaysTheFrontFallAndFenceDeathHoldsFiveElectroClips()
    {
        GameObject player = Level(() => Trigger<DogKillMachine>("DogMouth", new Vector3(0, 1, 0.5f)));
        CameraOrientedCharacterController boy = player.GetComponent<CameraOrientedCharacterController>();
        Engine.Step();
        Assert.True(boy.gfx.GetComponent<Animation>()["deathDogFrontAnimation"].enabled);
        Assert.Equal("DeathByDog(Clone)", player.GetComponentInChildren<DeathEffect>().name);

        // Resetting the engine with the same preferences file clears the first scene, so a second
        // level can be built inside the same test.
        Engine.Reset(prefsFile);
        player = Level();
        boy = player.GetComponent<CameraOrientedCharacterController>();
        boy.killed(null, CauseOfDeath.Fence);
        // A fence death holds Dieing for five electro clip lengths plus timeBeforeRespaw. For
        // example, with a 1 s clip and a 2 s wait the state changes at 7 s, so the boy is checked
        // at 6.9 s and again at 7.1 s.
        Seconds(boy.electroAnimation.length * 5 + boy.timeBeforeRespaw - 0.1f);
        Assert.True(boy._state.isState(CharacterState.Dieing));
        Seconds(0.2f);
        Assert.True(boy._state.isState(CharacterState.Died));
    }

    [Fact]
    public void MetalThatSticksHurtsAndAHealthPackHealsUpToMax()
    {
        Metal can = null;
        GameObject player = Level(() =>
        {
            // The charger starts the magnet charged, so the can three units ahead is pulled in and
            // hits the boy.
            Scenes.Make("Charger", Vector3.zero).AddComponent<SetInitiallyCharged>();
            can = Scenes.Can(new Vector3(0, 0.2f, 3));
            can.damage = 8;
            Scenes.Shape<SphereCollider>(Scenes.Make("HealthPack", new Vector3(0, 1, -4)), true).gameObject.AddComponent<HealthPack>();
        });
        CameraOrientedCharacterController boy = player.GetComponent<CameraOrientedCharacterController>();
        // Until fails the test if the can has not stuck to the boy within three seconds.
        Until(() => !can.isDetached, 3);
        Assert.True(boy._state.isState(CharacterState.getHitLeft) || boy._state.isState(CharacterState.getHitRight));
        // Moving onto the pack heals; the two steps let the trigger register before damage is
        // applied.
        player.transform.position = new Vector3(0, 0, -4);
        Engine.Step(2);
        // After the heal the boy survives 9 points of damage but not a 10th, which bounds the
        // healed health between those two totals.
        player.GetComponent<Health>().Interact(-9, CauseOfDeath.Metal);
        Assert.True(boy.IsAlive);
        player.GetComponent<Health>().Interact(-1, CauseOfDeath.Metal);
        Assert.False(boy.IsAlive);
    }

    [Fact]
    public void HealthStaysWithinItsLimitsAndDiesOnce()
    {
        Health4Objects glass = null;
        DogAI dog = null;
        Level(() =>
        {
            glass = Scenes.Make("Glass", new Vector3(5, 0, 5)).AddComponent<Health4Objects>();
            glass.Max = 3;
            dog = Scenes.Dog(new Vector3(-5, 0, -5), false);
        });
        // The glass has a Max of 3. Adding 5 is capped at 3, taking 2 leaves 1 and the glass still
        // exists, and taking the last 1 destroys it by the next step.
        glass.Interact(5, CauseOfDeath.Metal);
        glass.Interact(-2, CauseOfDeath.Metal);
        Engine.Step();
        // Assert.True and Assert.False on a Unity object use its bool conversion, which turns
        // false once the object is destroyed.
        Assert.True(glass);
        glass.Interact(-1, CauseOfDeath.Metal);
        Engine.Step();
        Assert.False(glass);
        Health4Dog dogHealth = dog.GetComponent<Health4Dog>();
        // The heal of 3 between the hits of 5 and 3 still leaves the dog disabled after the step.
        dogHealth.Interact(-5, CauseOfDeath.Metal);
        dogHealth.Interact(3, CauseOfDeath.Metal);
        dogHealth.Interact(-3, CauseOfDeath.Metal);
        Engine.Step();
        Assert.False(dog.enabled);
    }

    [Fact]
    public void CheckPointStoresTheSpotInThePlayerAndTheRespawnManagerOnce()
    {
        GameObject checkpoint = null, manager = null;
        GameObject player = Level(() =>
        {
            checkpoint = Trigger<CheckPoint>("CheckPoint", new Vector3(0, 1, 3));
            manager = Scenes.Make("RespawnManager", Vector3.zero, null, "RespawnManager");
            manager.AddComponent<RespawnManager>();
        });
        // Walking forward carries the boy into the checkpoint three units ahead; Until gives up
        // after two seconds.
        Input.SetAxis("Vertical", 1);
        Until(() => player.GetComponent<CameraOrientedCharacterController>().lastCheckPoint == new Vector3(0, 1, 3), 2);
        Assert.Equal(new Vector3(0, 1, 3), manager.GetComponent<RespawnManager>().currentPos);
        // The checkpoint's collider is turned off once it is used, so it stores the spot only
        // once.
        Assert.False(checkpoint.collider.enabled);
    }

    [Fact]
    public void DeathZoneDestroysWhatFallsIntoIt()
    {
        Metal can = null;
        Level(() =>
        {
            can = Scenes.Can(new Vector3(8, 3, 8));
            // The can falls from three units up into the pit's collider, which is built with
            // Shape's flag false, and is gone within a second.
            Scenes.Shape<BoxCollider>(Scenes.Make("Pit", new Vector3(8, 0, 8)), false).gameObject.AddComponent<DeathZone>();
        });
        Seconds(1);
        Assert.False(can);
    }
}
