/*
 * Switch receiver that plays the on or off Animation, skipping any that is unset.
 */
using UnityEngine;

public class SwitchReceiverAnimation : SwitchReceiverBase {
	
	public Animation on;
	public Animation off;
	
	public override void OnSwitchOn()
	{
		if(on != null)
			on.Play();
	}

	public override void OnSwitchOff()
	{
		if(off != null)
			off.Play();
	}
}
