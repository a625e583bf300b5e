using UnityEngine;

/// <summary>
/// The end of the witch: thrown metal defeats her once, and the player dances.
/// </summary>
public class WitchEndScene : MonoBehaviour {
	private bool done = false;

	public void Kill() {
		if (done)
			return;
		done = true;
		GameObject.FindGameObjectWithTag("Witch").SetActiveRecursively(false);
		GameObject.FindGameObjectWithTag("Player").GetComponent<CameraOrientedCharacterController>().VictoryDance();
	}
}
