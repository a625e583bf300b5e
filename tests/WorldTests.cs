using UnityEngine;
using Xunit;

public class WorldTests : GameTest
{
    [Fact]
    public void FloorSwitchTurnsItsObjectOnAndOffAfterWaitTime()
    {
        FloorSwitch plate = null;
        GameObject player = Level(() => plate = Scenes.Switch(new Vector3(0, 0, 4), InterpretedMass.light));
        GameObject gate = Object.FindObjectOfType(typeof(SwitchReceiverGameObjectOnOff)) is SwitchReceiverGameObjectOnOff r ? r.obj : null;
        Assert.False(gate.active);
        Input.SetAxis("Vertical", 1);
        Until(() => gate.active, 3);
        Until(() => player.transform.position.z > 6, 3);
        Input.SetAxis("Vertical", 0);
        Seconds(plate.waitTime - 0.5f);
        Assert.True(gate.active);
        Seconds(1);
        Assert.False(gate.active);
    }
}
