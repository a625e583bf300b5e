/*
 * Sets the playback speed of the state named after anim's name on this object's own Animation
 * component. By default it plays forward at 1 when the switch is on and in reverse at -1 when off;
 * Start applies the off speed first.
 */
using UnityEngine;

public class SwitchReceiverAnimationSpeed : SwitchReceiverBase {
    public Animation anim;
    public float animationSpeedWhenOn = 1;
    public float animationSpeedWhenOff = -1;

    // Use this for initialization
    protected override void Start () 
    { 
        base.Start();
        OnSwitchOff();
    }
    
    public override void OnSwitchOn()
    {
        if(anim == null) return;
		GetComponent<Animation>()[anim.name].speed = animationSpeedWhenOn;
    }
    
    public override void OnSwitchOff()
    {
        if(anim == null) return;
		GetComponent<Animation>()[anim.name].speed = animationSpeedWhenOff;
    }
    

}
