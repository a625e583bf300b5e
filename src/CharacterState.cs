/// <summary>
/// The player's states; each picks the animation clip that CameraOrientedCharacterController plays.
/// </summary>
public enum CharacterState {
	Idle,
	IdleTurn,
	Dance,
	Walking,
	Running,
	DemagRunning,
	DebugRunning,
	Jumping,
	Talking,
	SuckedUp,
	PickUp,
	Dieing,
	Died,
	getHitLeft,
	getHitRight,
	VictoryDance
}
