/*
 * Starts a set of arm animations, each after its own delay, once the linked floor switch turns on.
 * A zero startTime means the switch has not been turned on yet, and switching off only logs a
 * message.
 */
using UnityEngine;

public class CompressingArmArray : SwitchReceiverBase {

    public Animation [] compressingArms;
    public float [] delays;
    
    private float startTime;

    // Use this for initialization
    protected override void Start () 
    { 
        base.Start();

        foreach(Animation ani in compressingArms)
        {
            ani.playAutomatically = false;
            ani.Stop();
        }

        startTime = 0.0f;
    }
    
    public override void OnSwitchOff()
    {
        Debug.Log("x Exit");
    }
    
    public override void OnSwitchOn()
    {
        startTime = Time.time;
    }
    
    
    // Update is called once per frame
    void Update()
    {
        if (startTime > 0)
        {
            for (int i = 0; i < compressingArms.Length; ++i )
            {
                // A missing delay entry counts as zero. With switch-on at 10 s and delays {0,
                // 0.5}, arm 1 starts on the first frame after 10.5 s. Any arm that stops later is
                // restarted, because startTime is never reset.
                float delay = delays.Length > i ? delays[i] : 0.0f;
                if (!compressingArms[i].isPlaying && Time.time > startTime + delay)
                {
                    compressingArms[i].Play();
                }
            }
        }
    }
}
