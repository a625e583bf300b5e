/*
 * On player entry, passes HealthPoints to the player's Health with the Metal cause.
 */
using UnityEngine;

public class HealthPack : PickUpBase
{
	public int HealthPoints = 10;
	
	protected override void OnPlayerEnter(GameObject player)
	{
		player.GetComponent<Health>().Interact(HealthPoints, CauseOfDeath.Metal);
	}
}
