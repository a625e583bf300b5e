/*
 * Charges or discharges the CraneMagnet on this same object when the switch changes, each state
 * choosing by its own flag. Start applies the off state, so by default the magnet begins
 * discharged.
 */
using UnityEngine;

public class SwitchReceiverMagnetOnOff : SwitchReceiverBase {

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
        if(isScriptOnWhenSwitchIsOn){
            GetComponent<CraneMagnet>().Charge();
        }else{
           GetComponent<CraneMagnet>().Discharge();
        }
    }
    
    public override void OnSwitchOff()
    {
        if(isScriptOnWhenSwitchIsOff){
            GetComponent<CraneMagnet>().Charge();
        }else{
           GetComponent<CraneMagnet>().Discharge();
        }
    }
   
}
