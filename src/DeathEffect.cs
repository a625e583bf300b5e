using UnityEngine;

/// <summary>
/// On each death-effect prefab: the source that killed the player.
/// </summary>
public class DeathEffect : MonoBehaviour {
	public GameObject CauseOfDeath;
}
