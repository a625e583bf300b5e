/*
 * Xunit tests of the dog's behaviour. Each test builds a level holding one or two dogs made by
 * Scenes.Dog from a position and a chained flag, then steps the engine. It then checks which
 * animation clip is enabled on the dog, where the dog stands, or what state the boy is in. Dogs
 * set to face +z right after the level is built are the ones expected to start chasing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DogTests : GameTest
{
    /// <summary>
    /// A clip counts as playing when its AnimationState is enabled, so every animation assertion
    /// below reads that flag.
    /// </summary>
    private static bool Plays(Component c, string clip) { return c.animation[clip].enabled; }

    [Fact]
    public void ADogThatSeesTheBoyTurnAwayChasesBitesAndEats()
    {
        DogAI dog = null;
        GameObject player = Level(() => dog = Scenes.Dog(new Vector3(0, 0, -10), false));
        // The facing is set after Level returns and before the first step, so the dog's first
        // update already sees this direction.
        dog.transform.forward = Vector3.forward;
        Engine.Step();
        // Any one of the three alert clips is enough after a single step, because the dog may be
        // at any of those stages when it first reacts.
        Assert.True(Plays(dog, "alertTransitionAnimation") || Plays(dog, "barkAnimation") || Plays(dog, "growlingAnimation"));
        Until(() => Plays(dog, "attackAnimation"), 3);
        // The bite must happen within attackDistance of the boy, so a dog that attacks from
        // farther away fails here.
        Assert.True(Vector3.Distance(dog.transform.position, player.transform.position) <= dog.attackDistance);
        CameraOrientedCharacterController boy = player.GetComponent<CameraOrientedCharacterController>();
        // Either hit state passes, since the side the boy is hit from depends on where the dog
        // reaches him.
        Until(() => boy._state.isState(CharacterState.getHitLeft) || boy._state.isState(CharacterState.getHitRight), 1);
        Until(() => Plays(dog, "eatingAnimation"), 3);
    }

    [Fact]
    public void ADogFacedByTheBoyBarksWithoutChasing()
    {
        DogAI dog = null;
        GameObject player = Level(() => dog = Scenes.Dog(new Vector3(0, 0, 10), false));
        Seconds(2);
        Assert.True(Plays(dog, "barkAnimation") || Plays(dog, "growlingAnimation"));
        // The 0.1 margin on z allows small drift, while a dog that moved toward the boy would
        // leave this range.
        Assert.InRange(dog.transform.position.z, 9.9f, 10.1f);
    }

    [Fact]
    public void AChainedDogStaysWithinItsChain()
    {
        DogAI dog = null;
        GameObject player = Level(() => dog = Scenes.Dog(new Vector3(0, 0, -20), true));
        dog.transform.forward = Vector3.forward;
        float farthest = 0;
        // The distance to the pole is sampled after every one of the 400 steps, so even a brief
        // overshoot of the chain is caught, not just the final position.
        for (int i = 0; i < 400; i++)
        {
            Engine.Step();
            farthest = Mathf.Max(farthest, Vector3.Distance(dog.transform.position, dog.pole.position));
        }
        // The 0.2 margin over chainLength absorbs the step size of the movement.
        Assert.True(farthest <= dog.chainLength + 0.2f, "went " + farthest + " from the pole");
        Assert.True(Vector3.Distance(dog.transform.position, player.transform.position) > dog.attackDistance);
    }

    [Fact]
    public void AnIdleDogWalksAboutOrStandsAtItsPost()
    {
        DogAI walker = null, stander = null;
        Level(() =>
        {
            walker = Scenes.Dog(new Vector3(80, 0, 80), false);
            stander = Scenes.Dog(new Vector3(-80, 0, 80), false);
            // isStanding is set inside the builder, before any step, so the stander never begins
            // walking.
            stander.isStanding = true;
        });
        Seconds(1);
        Assert.True(Vector3.Distance(walker.transform.position, new Vector3(80, 0, 80)) > 1);
        Assert.True(Plays(walker, "runAnimation"));
        // Exact equality shows the standing dog has not moved at all, not even slightly.
        Assert.Equal(new Vector3(-80, 0, 80), stander.transform.position);
        Assert.True(Plays(stander, "idleAnimation"));
    }

    [Fact]
    public void AChasingDogRunsToDischargedMetalAndSniffsIt()
    {
        DogAI dog = null;
        Metal can = null;
        Level(() => { dog = Scenes.Dog(new Vector3(0, 0, -10), false); can = Scenes.Can(new Vector3(6, 0.2f, -12)); });
        dog.transform.forward = Vector3.forward;
        Seconds(0.2f);
        // Sending PlayerDischarging straight to the dog with the can's transform in an array
        // stands in for the boy discharging that can.
        dog.gameObject.SendMessage("PlayerDischarging", new[] { can.transform }, SendMessageOptions.DontRequireReceiver);
        Until(() => Engine.Played.Contains("sniff"), 3);
        // The sniff sound must play within sniffDistance plus a 0.3 margin of the can.
        Assert.True(Vector3.Distance(dog.transform.position, can.transform.position) <= dog.sniffDistance + 0.3f);
        Until(() => Plays(dog, "sniffAnimation"), 3);
    }

    [Fact]
    public void ThrownMetalKillsTheDog()
    {
        DogAI dog = null;
        Level(() =>
        {
            dog = Scenes.Dog(new Vector3(10, 0, 10), false);
            dog.isStanding = true;
            // The can sits at the dog's own spot on the AlmostMetal layer, so a single step must
            // be enough to kill the dog and disable its script.
            Scenes.Can(new Vector3(10, 0.2f, 10)).gameObject.layer = LayerMask.NameToLayer("AlmostMetal");
        });
        Engine.Step();
        Assert.True(Plays(dog, "deathAnimation"));
        Assert.False(dog.enabled);
    }
}
