using UnityEngine;

/// <summary>
/// Every array needs at least sounds.Length entries.
/// </summary>
public class shockwaveSound : MonoBehaviour
{
	public AudioClip[] sounds;
	public AudioSource[] audios;
	
	public float[] volumes;
	public float[] pitchs;
	public float[] delays;
	
	public float spawnSpeed = 2f;
	
	// range in which the pitchs will randomly fluctuate
	public float pitchMax = 0.1f;
	public float pitchMin = -0.1f;
	// overarching value controlling randomly fluctuating pitchs
	public float pitchMaster = 1;
	
	public float delayMax = 0;
	
	public float delayMin = 0;
	
	public float delayMaster = 0;

	// Volume manipulation for each clip.  The values in the volumes array control each clip.
	public float volumeMax = 0.2f;
	public float volumeMin = -0.2f;
	public float volumeMaster = 1;
	
	float[] vols;
	
	float[] pits;
	
	float[] randomVolVals;
	
	float nextRun;
	
	float[] playAudios;
	
	private SoundPriorityScript priorityScript;
	
	// Use this for initialization
	void Start ()
	{
		priorityScript = gameObject.GetComponent<SoundPriorityScript>();
		vols = new float[sounds.Length];

		pits = new float[sounds.Length];
		
		randomVolVals = new float[sounds.Length];
		
		playAudios = new float[sounds.Length];

		for (int i = 0; i < sounds.Length; i++){
			// Copied once, so later edits to volumes or pitchs have no effect.
			vols[i] = volumes[i];

			pits[i] = pitchs[i];
		}
	}
	
	void Update ()
	{
		
		
		// Controlling the volume and pitch of the audio. Performed every frame because controller could be lagging.
		for (int i = 0; i < sounds.Length; i++){
			
			// randomVolVals is all zero until the first scheduling round.
			audios[i].volume = (priorityScript.PrioritizedVolume)*volumeMaster*(vols[i] + randomVolVals[i]);

			
		}


		// Assigning a member of sounds to each channel(audio)  This needs to be performed every frame so the controller will glitch if it is turned off.
		for (int i = 0; i < sounds.Length; i++){
			
			audios[i].clip = sounds[i];
		}
		// nextRun starts at 0, so the first round happens on the first frame, then every
		// spawnSpeed seconds.
		if (nextRun < Time.time ){
			nextRun = Time.time + spawnSpeed;
			
			{
				for (int i =0; i < sounds.Length; i++){
					// Example: time 10, delayMaster 0, delays[i] 0.5 and zero random delay
					// schedule the clip for 10.5.
					playAudios[i] = Time.time + delayMaster + delays[i] + Random.Range(delayMin, delayMax);
					randomVolVals[i] = Random.Range(volumeMin, volumeMax);
					audios[i].pitch = pitchMaster*pits[i] + Random.Range(pitchMin, pitchMax);
				}
			}
		}
		for (int j = 0; j < sounds.Length; j++){
						if (playAudios[j] < Time.time){
							// Pushed forward so a clip plays once per round. The next round
							// overwrites it.
							playAudios[j] = Time.time + spawnSpeed;
							audios[j].Play();

							if(audios[j].clip != null){
								priorityScript.RegisterSound(audios[j].clip.length);
							}
    				}
		}
	
	}	
}
