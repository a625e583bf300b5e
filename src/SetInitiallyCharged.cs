using UnityEngine;

public class SetInitiallyCharged : MonoBehaviour
{ 
	public bool charge = true;
	// Use this for initialization
	void Start ()
	{
		GameObject MyMagnet = GameObject.FindGameObjectWithTag("Player");
		// An object tagged Player with a Magnet in its children must exist when this runs.
		Magnet CharMag = MyMagnet.GetComponentInChildren<Magnet>();
		
		CharMag.InitiallyCharged = charge;

	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
