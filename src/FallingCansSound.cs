/*
 * On any trigger entry, enables the audio source and the sibling SoundRandomScript, then disables
 * that script half a second later; the audio source stays enabled.
 */
using UnityEngine;
using System.Collections;

public class FallingCansSound : MonoBehaviour {

	public AudioSource audios;
	SoundRandomScript src;

	void Start () {
		src = this.gameObject.GetComponent<SoundRandomScript>();	
	}
	
	void OnTriggerEnter (Collider other) {
	

		audios.enabled = true;
		print ("hit" +other.gameObject.name);
		src.enabled = true;
		StartCoroutine("StopSound");
	}

	IEnumerator StopSound(){

		yield return new WaitForSeconds(0.5f);
		if(src.enabled){
			src.enabled = false;
		}
	}
}
