/*
 * Activates or deactivates obj according to the switch state, using one flag per state. Start
 * applies the off state, so by default obj stays hidden until the switch turns on.
 */
using UnityEngine;

public class SwitchReceiverGameObjectOnOff : SwitchReceiverBase {

    public GameObject obj;
    public bool isGameObjectOnWhenSwitchIsOff = false;
    public bool isGameObjectOnWhenSwitchIsOn = true;


    // Use this for initialization
    protected override void Start () 
    { 
        base.Start();
        OnSwitchOff();
    }
    
    public override void OnSwitchOn()
    {
        if(obj == null) return;
        obj.active = isGameObjectOnWhenSwitchIsOn;
    }
    
    public override void OnSwitchOff()
    {
        if(obj == null) return;
        obj.active = isGameObjectOnWhenSwitchIsOff;
    }
    


}
