/*
 * Base class for floor-switch receivers. Start hooks OnSwitchOn and OnSwitchOff to the FloorSwitch
 * events, so subclasses override those methods and must call base.Start. Without a switch, nothing
 * is hooked.
 */
using UnityEngine;

public class SwitchReceiverBase : MonoBehaviour 
{
    public FloorSwitch fs;

    // Use this for initialization
    protected virtual void Start () 
    {   
        if(fs != null)
        {
            fs.OnSwitchOn += OnSwitchOn;
            fs.OnSwitchOff += OnSwitchOff;
        }
        else
        {
            Debug.Log("WARNING: Floow Swiched not specified!");
        }
    }
    
    public virtual void OnSwitchOff()
    {
        Debug.Log("x Exit");
    }
    
    public virtual void OnSwitchOn()
    {
        Debug.Log("x Enter");
    }
    

}
