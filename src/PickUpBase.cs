using UnityEngine;

/// <summary>
/// A trigger that hands the player's object to OnPlayerEnter when the player walks in. It stays in
/// place afterwards.
/// </summary>
public abstract class PickUpBase : MonoBehaviour {
	void OnTriggerEnter(Collider other) {
		if (other.tag == "Player")
			OnPlayerEnter(other.gameObject);
	}

	protected abstract void OnPlayerEnter(GameObject player);
}
