using UnityEngine;
using System.Collections;

/// <summary>
/// The sister. While objectToFollow is set her NavMeshAgent follows it; null leaves her agent to
/// others.
/// </summary>
public class FemaleAI : MonoBehaviour {
	public GameObject objectToFollow;
	public AudioClip talkClip;
	public float followDistance = 1.5f;

	private NavMeshAgent agent;

	void Start() {
		agent = GetComponent<NavMeshAgent>();
	}

	void Update() {
		if (objectToFollow == null)
			return;
		if (Vector3.Distance(transform.position, objectToFollow.transform.position) > followDistance)
			agent.SetDestination(objectToFollow.transform.position);
		else
			agent.ResetPath();
	}

	public void StopMe() {
		objectToFollow = null;
		agent.ResetPath();
	}

	/// <summary>
	/// Plays her talk clip for seconds.
	/// </summary>
	public void Talk(float seconds) {
		audio.clip = talkClip;
		audio.Play();
		StartCoroutine(StopTalking(seconds));
	}

	private IEnumerator StopTalking(float seconds) {
		yield return new WaitForSeconds(seconds);
		audio.Stop();
	}
}
