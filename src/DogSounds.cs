/*
 * Plays dog sounds from a single sounds array. Each Play method picks a random clip from a fixed
 * index range and sets the pitch from that clip's pitchs entry times pitchMaster plus a random
 * offset. It then registers the clip length with SoundPriorityScript and starts playback. Update
 * derives the volume from the same index in volumes, so sounds, volumes and pitchs share index
 * order and need at least 14 entries for PlayHowl.
 */
using UnityEngine;

public class DogSounds : MonoBehaviour
{
	
	public AudioClip[] sounds;
	public AudioSource audio;
	public float[] volumes;
	public float[] pitchs;
	public float pitchMax = 0.10f;
	public float pitchMin =-0.10f;
	public float pitchMaster = 1f;
	public float volumeMax = 0.2f;
	public float volumeMin =-0.2f;
	public float volumeMaster = 1f;
	private float randomVolVals;
	private SoundPriorityScript priorityScript;
	// Use this for initialization
	void Start ()
	{
		priorityScript = this.gameObject.GetComponent<SoundPriorityScript> ();
	}
	
	public void PlayBark ()
	{
		// Integer Random.Range excludes its maximum: barks use 0 and 1, growl only 2, sniff 3 to
		// 4, whine 5, bite 6 to 8, run 9 to 11, howl 12 to 13.
		int s = Random.Range (0, 2);
		// Kept in a field because Update adds it to the volume on every frame; with the defaults
		// it lies between -0.2 and 0.2.
		randomVolVals = Random.Range (volumeMin, volumeMax);
		// With pitchs entry 1 and pitchMaster 1, the result falls between 0.9 and 1.1.
		audio.pitch = pitchMaster * pitchs[s] + Random.Range (pitchMin, pitchMax);
		audio.clip = sounds [s];
		priorityScript.RegisterSound (sounds[s].length);
		audio.Play ();
	}
	
	public void PlayGrowl ()
	{
		int s = Random.Range (2, 3);
		randomVolVals = Random.Range (volumeMin, volumeMax);
		
		audio.pitch = pitchMaster * pitchs[s] + Random.Range (pitchMin, pitchMax);
		audio.clip = sounds [s];
		priorityScript.RegisterSound (sounds[s].length);
		audio.Play ();
	}
	
	public void PlaySniff ()
	{
		int s = Random.Range (3, 5);
		randomVolVals = Random.Range (volumeMin, volumeMax);
		audio.pitch = pitchMaster * pitchs[s] + Random.Range (pitchMin, pitchMax);
		audio.clip = sounds [s];
		priorityScript.RegisterSound (sounds[s].length);
		audio.Play ();
	}
	
	public void PlayWhine ()
	{
		int s = Random.Range (5, 6);
		randomVolVals = Random.Range (volumeMin, volumeMax);
		audio.pitch = pitchMaster * pitchs[s] + Random.Range (pitchMin, pitchMax);
		audio.clip = sounds [s];
		priorityScript.RegisterSound (sounds[s].length);
		audio.Play ();
	}
	
	public void PlayBite ()
	{
		int s = Random.Range (6, 9);
		randomVolVals = Random.Range (volumeMin, volumeMax);
		audio.pitch = pitchMaster * pitchs[s] + Random.Range (pitchMin, pitchMax);
		audio.clip = sounds [s];
		priorityScript.RegisterSound (sounds[s].length);
		audio.Play ();
	}
	
	public void PlayRun ()
	{
		int s = Random.Range (9, 12);
		randomVolVals = Random.Range (volumeMin, volumeMax);
		audio.pitch = pitchMaster * pitchs[s] + Random.Range (pitchMin, pitchMax);
		audio.clip = sounds [s];
		priorityScript.RegisterSound (sounds[s].length);
		audio.Play ();
	}
	
	public void PlayHowl ()
	{
		int s = Random.Range (12, 14);
		randomVolVals = Random.Range (volumeMin, volumeMax);
		audio.pitch = pitchMaster * pitchs[s] + Random.Range (pitchMin, pitchMax);
		audio.clip = sounds [s];
		priorityScript.RegisterSound (sounds[s].length);
		
		audio.Play ();
	}
	/// <summary>
	/// Volume is recomputed every frame from the playing clip's own entry, so changes to the priority
	/// volume apply to a sound already playing.
	/// </summary>
	void Update ()
	{
		
		// The loop doesn't stop at a match, so if one clip sits at several indices, the last
		// entry's volume is used.
		for (int i = 0; i < sounds.Length; i++)
		{
			if (sounds [i] == audio.clip)
				audio.volume = priorityScript.PrioritizedVolume * volumeMaster * volumes [i] + randomVolVals;
		}
	}


}
