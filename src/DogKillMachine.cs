using UnityEngine;

/// <summary>
/// Trigger zone that kills the player when they enter it.
/// </summary>
public class DogKillMachine : MonoBehaviour
{
	private Vector3 pos;
	// Use this for initialization
	void Start ()
	{
		pos = this.gameObject.transform.position;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	void OnTriggerEnter (Collider other)
	{
		Health health = other.gameObject.GetComponent<Health4Player> ();
		if (health != null)
		{
			// Twice the maximum makes the hit deadly whatever health is left.
			health.Interact (-health.Max * 2, gameObject, CauseOfDeath.Dog);
		}
	}
}
