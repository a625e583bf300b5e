using UnityEngine;

/// <summary>
/// A breakable object such as glass: at 0 it breaks.
/// </summary>
public class Health4Objects : Health {
	protected override void OnDeath(GameObject source, CauseOfDeath cause) {
		Destroy(gameObject);
	}
}
