/*
 * Enables or disables a behaviour when the switch changes, each state choosing by its own flag;
 * Start applies the off state.
 */
using UnityEngine;

public class SwitchReceiverScriptOnOff : SwitchReceiverBase {

    public Behaviour script;
    public bool isScriptOnWhenSwitchIsOff = false;
    public bool isScriptOnWhenSwitchIsOn = true;

    // Use this for initialization
    protected override void Start () 
    { 
        base.Start();
        OnSwitchOff();
    }
    
    public override void OnSwitchOn()
    {
        // The component that changes is looked up on this object by script's type name, so script
        // only supplies the type.
        if(script == null) return;
        ((Behaviour)GetComponent(script.GetType().ToString())).enabled = isScriptOnWhenSwitchIsOn;
    }
    
    public override void OnSwitchOff()
    {
        if(script == null) return;
        ((Behaviour)GetComponent(script.GetType().ToString())).enabled = isScriptOnWhenSwitchIsOff;
    }
    

}
