using UnityEngine;

/// <summary>
/// Lets its container fall when the player enters its trigger.
/// </summary>
public class GravityActivator : MonoBehaviour {
	public GameObject container;

	void OnTriggerEnter(Collider other) {
		if (other.tag == "Player")
			TriggerEntered();
	}

	public void TriggerEntered() {
		foreach (Rigidbody rb in container.GetComponentsInChildren<Rigidbody>()) {
			rb.isKinematic = false;
			rb.useGravity = true;
		}
	}
}
