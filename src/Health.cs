using UnityEngine;

/// <summary>
/// Health between 0 and Max. A hit that leaves health above 0 is a hurt; reaching 0 is a death,
/// once. Subclasses react to hurt and death.
/// </summary>
public class Health : MonoBehaviour {
	public int Max = 10;
	protected int current;

	void Awake() {
		current = Max;
	}

	public void Interact(int amount, CauseOfDeath cause) {
		Interact(amount, null, cause);
	}

	/// <summary>
	/// A negative amount is damage. Once dead, nothing changes health until it is set again.
	/// </summary>
	public void Interact(int amount, GameObject source, CauseOfDeath cause) {
		if (current <= 0)
			return;
		current = Mathf.Clamp(current + amount, 0, Max);
		if (current == 0)
			OnDeath(source, cause);
		else if (amount < 0)
			OnHurt(source, cause);
	}

	protected virtual void OnHurt(GameObject source, CauseOfDeath cause) {
	}

	protected virtual void OnDeath(GameObject source, CauseOfDeath cause) {
	}
}
