/*
 * Plays a random stump sound with randomised pitch and volume. PlayStump picks and starts the
 * clip, and Update keeps its volume scaled by the sibling SoundPriorityScript.
 */
using UnityEngine;

public class compressingArmScript : MonoBehaviour {
	public AudioClip[] sounds;
	public AudioSource audio;
	public float[] volumes;
	public float[] pitchs;

	public float pitchMax = 0.1f;
	public float pitchMin = -0.1f;
	public float pitchMaster = 1.0f;
	public float volumeMax = 0.2f;
	public float volumeMin = -0.2f;
	public float volumeMaster = 1.0f;

	private float randomVolVals;
	private SoundPriorityScript priorityScript;


	void Start () 
	{
		priorityScript = gameObject.GetComponent("SoundPriorityScript") as SoundPriorityScript;
	} 

	public void PlayStump()
	{
		if(volumeMaster > 0)
		{
		int n = Random.Range(0, sounds.Length);
		randomVolVals = Random.Range( volumeMin,  volumeMax);
		// Pitch is the clip's own pitch scaled by pitchMaster, plus a random offset; volumes and
		// pitchs need an entry for every sound.
		audio.pitch = pitchMaster * pitchs[n] + Random.Range(pitchMin, pitchMax);
		audio.clip = sounds[n];
		priorityScript.RegisterSound(sounds[n].length);
		audio.Play();
	
		}

	}

	
	void Update () 
	{
		for(int i =0; i< sounds.Length; ++i)
		{
			// For example, volumes[i] of 0.8, an offset of -0.1, a master of 1 and a priority of 1
			// give a volume of 0.7.
			if(sounds[i] == audio.clip)
				audio.volume = priorityScript.PrioritizedVolume * volumeMaster * (volumes[i] + randomVolVals);
		}
	}
}
