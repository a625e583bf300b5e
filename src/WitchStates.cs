using UnityEngine;

/// <summary>
/// The witch's animation states. Each call plays its clip; the Force calls change at once, the
/// others wait until the current clip's hold is over.
/// </summary>
public class WitchStates : MonoBehaviour {
	public enum WitchState {
		Idle,
		Furious,
		Kidnap,
		Curse,
		CurseIdle,
		Walk,
		WalkGirl
	}

	public AnimationClip idleAnimation;
	public AnimationClip furiousAnimation;
	public AnimationClip kidnapAnimation;
	public AnimationClip curseAnimation;
	public AnimationClip curseIdleAnimation;
	public AnimationClip walkAnimation;
	public AnimationClip walkGirlAnimation;

	private StateMachine<WitchState> state = new StateMachine<WitchState>(WitchState.Idle);

	private void Play(WitchState s, AnimationClip clip, bool force) {
		if (force)
			state.ForceState(s, clip.length);
		else if (!state.SetState(s, clip.length, true))
			return;
		animation.CrossFade(clip.name);
	}

	public void Idle() { Play(WitchState.Idle, idleAnimation, false); }
	public void Furious() { Play(WitchState.Furious, furiousAnimation, false); }
	public void Kidnap() { Play(WitchState.Kidnap, kidnapAnimation, false); }
	public void Curse() { Play(WitchState.Curse, curseAnimation, false); }
	public void ForceCurseIdle() { Play(WitchState.CurseIdle, curseIdleAnimation, true); }
	public void ForceWalk() { Play(WitchState.Walk, walkAnimation, true); }
	public void ForceWalkGirl() { Play(WitchState.WalkGirl, walkGirlAnimation, true); }
}
