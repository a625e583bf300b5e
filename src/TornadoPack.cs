/*
 * On player entry, puts the player's Magnet into tornado mode for tornadoTimeOut and plays the
 * optional hurricane sound here.
 */
using UnityEngine;

public class TornadoPack : PickUpBase
{
	public float tornadoTimeOut = 10.0f;
    public AudioClip HurricaneSound;
    
	protected override void OnPlayerEnter(GameObject player)
	{
		player.GetComponentInChildren<Magnet>().tornadoMode(tornadoTimeOut);
        if(HurricaneSound)
            AudioSource.PlayClipAtPoint(HurricaneSound, transform.position);
	}
}
