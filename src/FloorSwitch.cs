/*
 * Pressure switch: a Player whose Magnet charMass reaches requiredMass raises OnSwitchOn on entry,
 * and leaving starts a waitTime countdown that raises OnSwitchOff unless a re-entry stops it
 * first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FloorSwitch : MonoBehaviour {
	public float waitTime = 10;
	public delegate void FloorSwitched();
	public event FloorSwitched OnSwitchOn;
	public event FloorSwitched OnSwitchOff;

	public InterpretedMass requiredMass = InterpretedMass.heavy;

	// Use this for initialization
	void Start () {
	
	}
	
	void OnTriggerEnter(Collider other)
	{
		if( other.tag == "Player")
		{
			Magnet m = other.transform.FindChild("Magnet").GetComponent<Magnet>();
			// The enum order decides the mass test; with no OnSwitchOn subscriber the pending
			// timer keeps running.
			if(m.charMass >= requiredMass && OnSwitchOn != null)
			{
				StopCoroutine("startTimer");
				OnSwitchOn();
			}
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if(other.tag == "Player")
		{
			// Stepping back on heavy enough within waitTime cancels this timer in OnTriggerEnter.
			StartCoroutine("startTimer");
		}
	}
	
	IEnumerator startTimer()
	{
		yield return new WaitForSeconds(waitTime);
		if(OnSwitchOff != null)
			OnSwitchOff();
	}
}
