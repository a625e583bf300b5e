/*
 * On every trigger entry, plays the attached SoundNonLoopRandomScript sound and spawns the prefab
 * as a child at this object's position. A coroutine destroys that instance three seconds later.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ContainerSound : MonoBehaviour {
    public GameObject prefab;
    private GameObject particles;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	void OnTriggerEnter(Collider other) {
        SoundNonLoopRandomScript soundScript = this.GetComponent<SoundNonLoopRandomScript>();
        soundScript.PlaySound();

        particles = (GameObject)Instantiate(prefab, this.transform.position, Quaternion.identity);
        particles.transform.parent = gameObject.transform;
        // The coroutine gets its own reference, so a later trigger that overwrites the particles
        // field still lets this instance be destroyed.
        StartCoroutine("TurnLightningOff", particles);


	}
    private IEnumerator TurnLightningOff(GameObject particles) {
        yield return new WaitForSeconds(3);
        Destroy(particles);
    }
}
