using UnityEngine;

/// <summary>
/// Plays one clip picked at random from sounds on this object's AudioSource, once.
/// </summary>
public class SoundNonLoopRandomScript : MonoBehaviour {
	public AudioClip[] sounds;

	public void PlaySound() {
		audio.clip = sounds[Random.Range(0, sounds.Length)];
		audio.Play();
	}
}
