using UnityEngine;

/// <summary>
/// Lowers this object's sounds while a sound of higher priority registered elsewhere is playing.
/// </summary>
public class SoundPriorityScript : MonoBehaviour {
	public int priority = 0;
	public float lowPriorityVolume = 0.3f;
	private float playingUntil;

	/// <summary>
	/// Records that this object started a sound lasting length seconds.
	/// </summary>
	public void RegisterSound(float length) {
		playingUntil = Mathf.Max(playingUntil, Time.time + length);
	}

	public float PrioritizedVolume {
		get {
			foreach (SoundPriorityScript other in FindObjectsOfType(typeof(SoundPriorityScript))) {
				if (other.priority > priority && other.playingUntil > Time.time)
					return lowPriorityVolume;
			}
			return 1;
		}
	}
}
