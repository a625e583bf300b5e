using UnityEngine;

public class SetInitiallyCharged : MonoBehaviour
{ 
	public bool charge = true;
	// Use this for initialization
	void Start ()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		// An object tagged Player with a Magnet in its children must exist when this runs.
		Magnet magnet = player.GetComponentInChildren<Magnet>();
		
		magnet.InitiallyCharged = charge;

	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
