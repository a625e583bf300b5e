using UnityEngine;

/// <summary>
/// Not a SwitchReceiverBase, so it receives no switch events.
/// </summary>
public class SwitchReceiverParticleSystemOnOff : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}
}
