using UnityEngine;

public class KillMachine : MonoBehaviour
{
	private Vector3 pos;
	// Use this for initialization
	void Start ()
	{
		pos = gameObject.transform.position;
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	void OnTriggerEnter(Collider other)
	{
		Health health = other.gameObject.GetComponent<Health>();
		if (health != null)
		{
			// Applies twice the maximum health as damage, so any target dies whatever its current
			// health.
			health.Interact(-health.Max * 2, gameObject, CauseOfDeath.KillMachine);
		}
		
	}
}
