/*
 * Holds Metal-layer rigidbodies near the crane and pulls the player toward it while charged.
 * Charge grabs the metal in range at once. After that, FixedUpdate grabs any more that come into
 * range and, each physics step, moves a player within range closer at pullSpeed and sets
 * isMagnetized. Discharge makes every held body non-kinematic again and empties the list.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The crane's magnet. While charged it holds the Metal-layer rigidbodies within range and pulls
/// the player to it; Discharge lets both fall.
/// </summary>
public class CraneMagnet : MonoBehaviour {
	public float range = 5f;
	public float pullSpeed = 3f;
	public bool inRange;

	private bool charged;
	private bool pullingPlayer;
	private List<Rigidbody> held = new List<Rigidbody>();
	private CameraOrientedCharacterController player;

	void Start() {
		player = GameObject.FindGameObjectWithTag("Player").GetComponent<CameraOrientedCharacterController>();
	}

	public void Charge() {
		charged = true;
		HoldMetal();
	}

	public void Discharge() {
		charged = false;
		foreach (Rigidbody rb in held) {
			if (rb != null)
				rb.isKinematic = false;
		}
		held.Clear();
		ReleasePlayer();
	}

	private void HoldMetal() {
		foreach (Collider c in Physics.OverlapSphere(transform.position, range)) {
			Rigidbody rb = c.GetComponent<Rigidbody>();
			if (c.gameObject.layer == LayerMask.NameToLayer("Metal") && rb != null && !held.Contains(rb)) {
				rb.velocity = Vector3.zero;
				rb.isKinematic = true;
				held.Add(rb);
			}
		}
	}

	private void ReleasePlayer() {
		// Only a pull this magnet started clears isMagnetized, so it leaves the flag alone when it
		// never set it.
		if (pullingPlayer && player != null)
			player.isMagnetized = false;
		pullingPlayer = false;
	}

	void FixedUpdate() {
		if (player == null)
			return;
		inRange = Vector3.Distance(player.transform.position, transform.position) <= range;
		if (!charged)
			return;
		HoldMetal();
		if (inRange) {
			pullingPlayer = true;
			player.isMagnetized = true;
			player.transform.position = Vector3.MoveTowards(player.transform.position, transform.position, pullSpeed * Time.deltaTime);
		} else {
			ReleasePlayer();
		}
	}
}
