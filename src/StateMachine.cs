using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds one state of T. A state can be held for a time (by Time.time); while it is held only
/// ForceState changes it. OnStateChange is raised on every change of state.
/// </summary>
public class StateMachine<T> {
	public delegate void StateChange(T oldState, T newState, float length);
	public event StateChange OnStateChange;

	private T state;
	private float heldUntil;
	private float restStart;
	private float lastRest;

	public StateMachine(T initial) {
		state = initial;
	}

	public T GetState() {
		return state;
	}

	public bool isState(T s) {
		return EqualityComparer<T>.Default.Equals(state, s);
	}

	private bool IsHeld {
		get { return Time.time < heldUntil; }
	}

	private void Change(T s, float length) {
		T old = state;
		state = s;
		heldUntil = Time.time + length;
		if (OnStateChange != null)
			OnStateChange(old, s, length);
	}

	/// <summary>
	/// Changes now, whatever holds, and holds s for length seconds.
	/// </summary>
	public void ForceState(T s, float length) {
		Change(s, length);
	}

	public bool SetState(T s) {
		return SetState(s, 0, false);
	}

	/// <summary>
	/// Returns false while the current state is held. Setting the state it is already in changes
	/// only the hold and raises no event.
	/// </summary>
	public bool SetState(T s, float length, bool hold) {
		if (IsHeld)
			return false;
		if (isState(s)) {
			if (hold)
				heldUntil = Time.time + length;
			return true;
		}
		Change(s, hold ? length : 0);
		return true;
	}

	/// <summary>
	/// The idle cycle, called every frame while standing still: rest, a held fidget every
	/// fidgetAfter seconds of rest, and bored for good once boredAfter seconds have passed since
	/// resting began.
	/// </summary>
	public bool SetState(T rest, T fidget, T bored, float fidgetAfter, float fidgetLength, float boredAfter) {
		if (IsHeld)
			return false;
		if (!isState(rest) && !isState(fidget) && !isState(bored)) {
			Change(rest, 0);
			restStart = lastRest = Time.time;
		} else if (isState(fidget)) {
			Change(rest, 0);
			lastRest = Time.time;
		} else if (isState(rest)) {
			if (Time.time - restStart >= boredAfter)
				Change(bored, 0);
			else if (Time.time - lastRest >= fidgetAfter)
				Change(fidget, fidgetLength);
		}
		return true;
	}
}
