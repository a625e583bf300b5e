using UnityEngine;

/// <summary>
/// The player's health: a hurt plays the hit, a death kills the player by its cause.
/// </summary>
public class Health4Player : Health {
	public void SetToMax() {
		current = Max;
	}

	protected override void OnHurt(GameObject source, CauseOfDeath cause) {
		GetComponent<CameraOrientedCharacterController>().getHit(source);
	}

	protected override void OnDeath(GameObject source, CauseOfDeath cause) {
		GetComponent<CameraOrientedCharacterController>().killed(source, cause);
	}
}
