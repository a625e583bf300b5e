using UnityEngine;

/// <summary>
/// The dog's health: at 0 the dog dies.
/// </summary>
public class Health4Dog : Health {
	protected override void OnDeath(GameObject source, CauseOfDeath cause) {
		GetComponent<DogAI>().killed();
	}
}
