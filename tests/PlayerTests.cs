/*
 * Tests the boy's movement and jumping, the magnet that pulls, holds, drags and throws metal, the
 * generic state machine, and the third-person camera. Boy, Magnet and Gfx look their components up
 * from the player field on each use. Charged builds a level in which the magnet starts charged,
 * and steps once more. Tests drive Input axes and buttons, with Hold setting both a button and its
 * axis. They then advance game time and check positions, layers, held mass, discharge power and
 * states. Two tests write the magnet's private mass field through reflection to set its mass
 * directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    private GameObject player;
    /// <summary>
    /// Each property re-queries, so it follows whichever object the last Charged or Level call
    /// stored in player.
    /// </summary>
    private CameraOrientedCharacterController Boy { get { return player.GetComponent<CameraOrientedCharacterController>(); } }
    private Magnet Magnet { get { return player.GetComponentInChildren<Magnet>(); } }
    private Animation Gfx { get { return Boy.gfx.GetComponent<Animation>(); } }

    private void Charged(System.Action extras = null)
    {
        // SetInitiallyCharged on an extra object starts the magnet charged; the added Step lets
        // that take effect before the test begins.
        player = Level(() => { Scenes.Make("Charger", Vector3.zero).AddComponent<SetInitiallyCharged>(); if (extras != null) extras(); });
        Engine.Step();
    }

    [Fact]
    public void MoveRunsRelativeToTheCameraAndJumpLeavesTheFloor()
    {
        Charged();
        // The camera faces +x and camera control is switched off, so forward input runs along x.
        // After two seconds the boy is between 8 and 12 on x, with z unchanged.
        Camera.main.transform.rotation = Quaternion.LookRotation(Vector3.right);
        Boy.GetComponent<ThirdPersonCamera>().isEnabled = false;
        Input.SetAxis("Vertical", 1);
        Seconds(2);
        Assert.InRange(player.transform.position.x, 8f, 12f);
        Assert.InRange(player.transform.position.z, -0.1f, 0.1f);
        Assert.True(Boy._state.isState(CharacterState.Running));
        Assert.True(Gfx["runAnimation"].enabled);
        Input.SetButton("Jump", true);
        Until(() => Boy.IsJumping(), 1);
        // 0.15 s after the jump starts the boy is above 0.3.
        Seconds(0.15f);
        Assert.True(player.transform.position.y > 0.3f);
        Assert.True(Boy._state.isState(CharacterState.Jumping));
    }

    [Fact]
    public void TooHeavyToJumpOnlyHops()
    {
        Charged();
        // With the limit below zero even an empty magnet counts as too heavy, so Jump gives no
        // jump and clears canJump.
        Boy.noJumpMass = -1;
        Input.SetButton("Jump", true);
        Seconds(0.2f);
        Assert.False(Boy.IsJumping());
        Assert.False(Boy.canJump);
    }

    [Fact]
    public void ChargedMagnetPullsACanThatSticksToTheBodyAndGlows()
    {
        Metal can = null;
        Charged(() =>
        {
            can = Scenes.Can(new Vector3(0, 0.2f, 6));
            // A single sound, in a child or on the metal itself; the second can is out of reach.
            foreach (GameObject holder in new[] { Scenes.Make("AttractSound", can.transform.position, can.gameObject), Scenes.Can(new Vector3(30, 0.2f, 0)).gameObject })
            {
                holder.AddComponent<SoundPriorityScript>();
                holder.AddComponent<SoundRandomScript>().sounds = new AudioClip[0];
            }
        });
        // Until fails if the can has not stuck within three seconds.
        Until(() => !can.isDetached, 3);
        // One stuck can adds 1 to Mass and moves the can to the StickingMetal layer.
        Assert.Equal(1f, Magnet.Mass);
        Assert.Equal(LayerMask.NameToLayer("StickingMetal"), can.gameObject.layer);
        Assert.True(Vector3.Distance(can.transform.position, Magnet.transform.position) < 1);
        Assert.True(can.glow.renderer.material.color.a > 0.2f);
        // The stuck can follows the body: after the boy moves three units sideways, one step keeps
        // it within a unit of the magnet.
        player.transform.position += Vector3.right * 3;
        Engine.Step();
        Assert.True(Vector3.Distance(can.transform.position, Magnet.transform.position) < 1);
    }

    [Fact]
    public void CansThatReachTheBodyInTheSameStepBothStick()
    {
        Metal left = null, right = null;
        // The cans stand symmetrically, 1.5 to each side, so both reach the body in the same step;
        // both must stick, for a Mass of 2.
        Charged(() => { left = Scenes.Can(new Vector3(-1.5f, 0.2f, 3)); right = Scenes.Can(new Vector3(1.5f, 0.2f, 3)); });
        Until(() => !left.isDetached || !right.isDetached, 3);
        Assert.False(left.isDetached || right.isDetached);
        Assert.Equal(2f, Magnet.Mass);
    }

    [Fact]
    public void MetalTooHeavyToLiftIsDraggedAlong()
    {
        Metal crate = null;
        Charged(() =>
        {
            crate = Scenes.Can(new Vector3(0, 0.2f, 4));
            // It cannot be lifted, but a light magnet can pull it on touch, so the crate is
            // dragged rather than carried; its mass of 3 gives the medium tier.
            crate.requiredMass = InterpretedMass.impossiblyHeavy;
            crate.requiredMassTouchPull = InterpretedMass.light;
            crate.mass = 3;
            foreach (string name in new[] { "AttractSound", "ShakeSound" })
            {
                GameObject sounds = Scenes.Make(name, crate.transform.position, crate.gameObject);
                sounds.AddComponent<SoundPriorityScript>();
                sounds.AddComponent<SoundRandomScript>().sounds = new AudioClip[0];
            }
        });
        Magnet.dragSpeed = 5;
        Until(() => !crate.isDetached, 3);
        // A dragged crate goes to the AlmostMetal layer, not StickingMetal.
        Assert.Equal(LayerMask.NameToLayer("AlmostMetal"), crate.gameObject.layer);
        Engine.Step();
        Assert.Equal(InterpretedMass.medium, Magnet.charMass);
        float before = crate.transform.position.z;
        Input.SetAxis("Vertical", 1);
        Seconds(1);
        // Walking forward for a second pulls the crate more than a unit along z.
        Assert.True(crate.transform.position.z > before + 1);
    }

    [Fact]
    public void MetalLayerObjectsWithoutAMetalScriptAreSkippedInRangeAndOut()
    {
        GameObject pipe = null;
        // The pipe is on the Metal layer but has no Metal script. It is checked while in range and
        // again after moving fifty units away, and Mass stays 0 both times.
        Charged(() => pipe = Scenes.Shape<SphereCollider>(Scenes.Make("Pipe", new Vector3(0, 0.5f, 3), null, "Untagged", "Metal"), false).gameObject);
        Engine.Step(2);
        pipe.transform.position = new Vector3(0, 0.5f, 50);
        Engine.Step(2);
        Assert.Equal(0f, Magnet.Mass);
    }

    [Fact]
    public void MassTiersFollowTheThresholdsAndTheTornado()
    {
        Charged();
        Magnet m = Magnet;
        System.Reflection.FieldInfo mass = typeof(Magnet).GetField("mass", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // Held mass below 2 is light, from 2 to below 4 is medium, and from 4 is heavy; each value
        // is checked one step after it is written.
        foreach (var (held, tier) in new[] { (1.9f, InterpretedMass.light), (2f, InterpretedMass.medium), (3.9f, InterpretedMass.medium), (4f, InterpretedMass.heavy) })
        {
            mass.SetValue(m, held);
            Engine.Step();
            Assert.Equal(tier, m.charMass);
        }
        // While the tornado runs the tier reads light whatever the mass.
        m.tornadoMode(10);
        m.isTornado = true;
        Engine.Step();
        Assert.Equal(InterpretedMass.light, m.charMass);
    }

    [Fact]
    public void ExplodeThrowsStuckMetalAfterTheDelayWithAShockwaveAndTellsDogs()
    {
        Metal can = null;
        DogAI dog = null;
        Charged(() => { can = Scenes.Can(new Vector3(0, 0.2f, 3)); dog = Scenes.Dog(new Vector3(0, 0, -20), false); });
        Until(() => !can.isDetached, 3);
        float power = Magnet.currentDischargePower;
        Hold("Explode", true);
        // The can stays stuck until explodeDelay has passed; checking 0.1 s before and 0.1 s after
        // brackets the moment.
        Seconds(Magnet.explodeDelay - 0.1f);
        Assert.False(can.isDetached);
        Seconds(0.2f);
        Assert.True(can.isDetached);
        Assert.True(can.rigidbody.velocity.magnitude > 100);
        Assert.Equal(0f, Magnet.Mass);
        // Throwing one can costs about 10 power and drops it to AlmostMetal. The dog nearby gets
        // the can as its only metal to chase.
        Assert.InRange(power - Magnet.currentDischargePower, 9.9f, 10.3f);
        Assert.Equal(LayerMask.NameToLayer("AlmostMetal"), can.gameObject.layer);
        Assert.Same(can.transform, dog.metalsToChase.Single());
        Seconds(1);
        // A second later the shockwave has grown past 4 and the magnet stays uncharged while
        // Explode is held; releasing it recharges the magnet and shows the sparks.
        Assert.True(player.GetComponentInChildren<ShockWave>().transform.localScale.x > 4);
        Assert.False(Magnet.IsCharged);
        Hold("Explode", false);
        Seconds(0.1f);
        Assert.True(Magnet.IsCharged);
        Assert.True(Magnet.sparks.gameObject.active);
    }

    [Fact]
    public void ReleasingExplodeBeforeTheDelayCancelsTheDischarge()
    {
        Metal can = null;
        Charged(() => can = Scenes.Can(new Vector3(0, 0.2f, 3)));
        Until(() => !can.isDetached, 3);
        Hold("Explode", true);
        // Releasing after 0.2 s, before explodeDelay, leaves the can stuck and the magnet charged.
        Seconds(0.2f);
        Hold("Explode", false);
        Seconds(1);
        Assert.False(can.isDetached);
        Assert.True(Magnet.IsCharged);
    }

    [Fact]
    public void DischargeCostsPowerByMassAndIsRefusedWithoutEnough()
    {
        Charged();
        Magnet m = Magnet;
        System.Reflection.FieldInfo mass = typeof(Magnet).GetField("mass", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // Worked cases: mass 2.5 with 30 power is allowed and leaves about 5 to 6.2, mass 4 is
        // refused with 49, and mass 9 is allowed with 100.
        mass.SetValue(m, 2.5f);
        Engine.Step();
        m.currentDischargePower = 30;
        Assert.True(m.canDischarge());
        Hold("Explode", true);
        Seconds(m.explodeDelay + 0.05f);
        Assert.InRange(m.currentDischargePower, 5f, 6.2f);
        Hold("Explode", false);
        Seconds(0.1f);
        mass.SetValue(m, 4f);
        Engine.Step();
        m.currentDischargePower = 49;
        Assert.False(m.canDischarge());
        mass.SetValue(m, 9f);
        Engine.Step();
        m.currentDischargePower = 100;
        Assert.True(m.canDischarge());
    }

    [Fact]
    public void PowerDrainsWhileDischargedAndRechargesAtZero()
    {
        Charged();
        Hold("Explode", true);
        Seconds(1);
        // Power set to 1 while discharged keeps draining and the sparks go out. Within half a
        // second more the sparks come back.
        Magnet.currentDischargePower = 1;
        Seconds(0.2f);
        Assert.True(Magnet.currentDischargePower < 1);
        Assert.False(Magnet.sparks.gameObject.active);
        Until(() => Magnet.sparks.gameObject.active, 0.5f);
    }

    [Fact]
    public void TornadoPotionSpinsHeldMetalAndThrowsItOnRelease()
    {
        Metal can = null;
        Charged(() =>
        {
            can = Scenes.Can(new Vector3(0, 0.2f, 3));
            // The pack lasts 5 s. The boy is moved onto it after the can has stuck, and the two
            // steps let the trigger give the potion.
            Scenes.Shape<SphereCollider>(Scenes.Make("TornadoPack", new Vector3(0, 1, -3)), true).gameObject.AddComponent<TornadoPack>().tornadoTimeOut = 5;
        });
        Until(() => !can.isDetached, 3);
        player.transform.position = new Vector3(0, 0, -3);
        Engine.Step(2);
        Assert.True(Magnet.haveTornadoPotion);
        // Holding the potion draws the crosshair9 texture.
        Assert.Contains(Engine.Drawn, i => i.kind == "texture" && i.text == "crosshair9");
        Hold("Explode", true);
        Seconds(0.1f);
        Assert.True(Magnet.isTornado);
        // Explode with the potion starts the tornado, and the held can circles 1.5 to 2.1 units
        // from the magnet.
        Assert.InRange(Vector3.Distance(can.transform.position, Magnet.transform.position), 1.5f, 2.1f);
        Vector3 spinning = can.rigidbody.velocity;
        Hold("Explode", false);
        Engine.Step();
        Assert.True(can.isDetached);
        // On release the can is let go. Its velocity gains more than 4 along the ray through the
        // mouse position, and Mass returns to 0.
        Assert.True(Vector3.Dot(can.rigidbody.velocity - spinning, Camera.main.ScreenPointToRay(Input.mousePosition).direction) > 4);
        Assert.Equal(0f, Magnet.Mass);
        Seconds(5);
        Assert.False(Magnet.haveTornadoPotion);
    }

    [Fact]
    public void WithoutTheChargeExplodePicksUpCansNearby()
    {
        Metal near = null, far = null;
        // No charger here, so the magnet starts uncharged. The can about 1.4 away is picked up and
        // deactivated within 0.4 s; the one 8 away stays.
        player = Level(() => { near = Scenes.Can(new Vector3(1, 0.2f, 1)); far = Scenes.Can(new Vector3(8, 0.2f, 0)); });
        Hold("Explode", true);
        Engine.Step();
        Assert.True(Boy._state.isState(CharacterState.PickUp));
        Seconds(0.4f);
        Assert.False(near.gameObject.active);
        Assert.True(far.gameObject.active);
    }
}

/// <summary>
/// Checks StateMachine timing, where a duration with true holds a state, and the idle cycle
/// overload.
/// </summary>
public class StateMachineTests : GameTest
{
    [Fact]
    public void HeldStatesRefuseSetStateUntilTheirTimeButYieldToForceState()
    {
        StateMachine<CharacterState> s = new StateMachine<CharacterState>(CharacterState.Idle);
        int changes = 0;
        s.OnStateChange += (from, to, length) => changes++;
        // Jumping is held for 1 s. A plain request is refused, and so is another held request
        // after 0.5 s.
        Assert.True(s.SetState(CharacterState.Jumping, 1, true));
        Assert.False(s.SetState(CharacterState.Running));
        Seconds(0.5f);
        Assert.False(s.SetState(CharacterState.Running, 5, true));
        // ForceState overrides the hold and sets a new 2 s one; Idle is refused at 1.9 s.
        s.ForceState(CharacterState.Dieing, 2);
        Seconds(1.9f);
        Assert.False(s.SetState(CharacterState.Idle));
        Seconds(0.2f);
        // Once the hold has expired, setting Dieing again is accepted and holds for 1 s. It adds
        // no change event, so the count is still 2 until Idle is taken 1.1 s later.
        Assert.True(s.SetState(CharacterState.Dieing, 1, true));
        Assert.False(s.SetState(CharacterState.Idle));
        Assert.Equal(2, changes);
        Seconds(1.1f);
        Assert.True(s.SetState(CharacterState.Idle));
        Assert.True(s.isState(CharacterState.Idle));
        Assert.Equal(3, changes);
    }

    [Fact]
    public void TheIdleCycleRestsFidgetsAndEndsBored()
    {
        StateMachine<CharacterState> s = new StateMachine<CharacterState>(CharacterState.Running);
        // The same idle request is made every frame. After 101 frames it has moved to IdleTurn,
        // which refuses further calls for about a second. After 200 more frames it reaches Dance,
        // which remains after five more seconds.
        System.Func<bool> idle = () => s.SetState(CharacterState.Idle, CharacterState.IdleTurn, CharacterState.Dance, 2, 1, 6);
        idle();
        Assert.True(s.isState(CharacterState.Idle));
        for (int i = 0; i < 101; i++) { Engine.Step(); idle(); }
        Assert.True(s.isState(CharacterState.IdleTurn));
        Assert.False(idle());
        Seconds(1.1f);
        idle();
        Assert.True(s.isState(CharacterState.Idle));
        for (int i = 0; i < 200; i++) { Engine.Step(); idle(); }
        Assert.True(s.isState(CharacterState.Dance));
        Seconds(5);
        idle();
        Assert.True(s.isState(CharacterState.Dance));
    }
}

/// <summary>
/// The camera starts five units behind the boy, aimed 1.5 above him, and the pause menu locks the
/// cursor.
/// </summary>
public class CameraTests : GameTest
{
    [Fact]
    public void TheCameraStaysBehindTheBoyAsTheMouseTurnsAndTiltsIt()
    {
        GameObject player = Level(() => Scenes.Fill(Scenes.Make("PauseMenu", Vector3.zero).AddComponent<Pause>()));
        Engine.Step();
        Transform cam = Camera.main.transform;
        Assert.InRange(cam.position.z, -5.1f, -4.9f);
        Assert.True(Vector3.Angle(cam.forward, player.transform.position + Vector3.up * 1.5f - cam.position) < 1);
        Assert.True(Screen.lockCursor);
        // Six frames of Mouse X carry the camera round to x = -5. Four frames of Mouse Y raise it
        // by 5·sin 10°, about 0.87, which the test reads as a 10° tilt.
        Input.SetAxis("Mouse X", 1);
        Engine.Step(6);
        Input.SetAxis("Mouse X", 0);
        Assert.InRange(cam.position.x, -5.1f, -4.9f);
        float height = cam.position.y;
        Input.SetAxis("Mouse Y", -1);
        Engine.Step(4);
        Assert.InRange(cam.position.y - height, 5 * Mathf.Sin(10 * Mathf.Deg2Rad) - 0.05f, 5 * Mathf.Sin(10 * Mathf.Deg2Rad) + 0.05f);
    }
}
