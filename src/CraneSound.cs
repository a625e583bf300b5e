using UnityEngine;

public class CraneSound: MonoBehaviour {
	// Use this for initialization
	void Start () {
	}


	
	// Update is called once per frame
	void Update () {
		float speed = GetComponent<Animation>()["Crane1"].speed;
		// Only an exact speed of 1 enables the sound; a paused, slowed or reversed crane stays
		// silent.
		if(speed==1){
			GetComponent<SoundRandomScript>().enabled=true;
		}else{
			GetComponent<SoundRandomScript>().enabled=false;
		}
	}
}
