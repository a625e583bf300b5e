/// <summary>
/// What killed the player; it picks the death clip, effect and narration.
/// </summary>
public enum CauseOfDeath {
	Metal,
	Dog,
	KillMachine,
	Fence,
	Witch
}
