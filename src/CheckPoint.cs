/*
 * When an object tagged Player enters the trigger, records this checkpoint with the RespawnManager
 * if one exists and as the player's lastCheckPoint position.
 */
using UnityEngine;

public class CheckPoint : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnTriggerEnter(Collider other)
	{
	
		if( other.tag == "Player")
		{

			GameObject respawn = GameObject.FindGameObjectWithTag("RespawnManager");
			
			if(respawn != null)
			{
				respawn.GetComponent<RespawnManager>().SetCheckPoint(this.transform);
			}
			
			CameraOrientedCharacterController player = other.GetComponent<CameraOrientedCharacterController>();
			player.lastCheckPoint = this.gameObject.transform.position;
			// Disabling the collider makes each checkpoint fire only once.
			collider.enabled = false;
			
		}
	
	}
}
