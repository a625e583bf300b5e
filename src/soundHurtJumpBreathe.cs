/*
 * Plays randomly chosen hurt, jump and breathing clips through one AudioSource, each with a random
 * pitch and volume offset, and registers each clip's length with the SoundPriorityScript on the
 * same object. Update sets the source's volume every frame by finding which array holds the
 * current clip, and calls the breathe method while the player's magnet discharge power is between
 * 20 and 25 inclusive.
 */
using UnityEngine;

public class soundHurtJumpBreathe : MonoBehaviour
{
	public AudioClip[] soundsHurt;
	public AudioClip[] soundsJump;
	public AudioClip[] soundsBreathe;
	public AudioSource audio;
	public float pitchMax = 0.1f;
	public float pitchMin = -0.1f;
	public float pitchMaster = 1;
	public float[] volumesHurt;
	public float[] volumesJump;
	public float[] volumesBreathe;
	public float volumeMax = 0.2f;
	public float volumeMin = -0.2f;
	public float volumeMaster = 1;
	public float[] pitchs;
	private GameObject mag;
	private float randomVolVals;
	private SoundPriorityScript priorityScript;
	
	void Start(){
		priorityScript = gameObject.GetComponent<SoundPriorityScript>();
	}
	
	public void PlaySoundHurt()
	{
		int randomval = Random.Range(0, soundsHurt.Length);

		// One shared volume offset; each Play call overwrites it, and Update applies it to
		// whatever clip is current.
		randomVolVals = Random.Range(volumeMin, volumeMax);

		// pitchs is indexed with the clip's random index, so it must be at least as long as each
		// clip array.
		audio.pitch = pitchMaster*pitchs[randomval] + Random.Range(pitchMin, pitchMax);
		audio.clip = soundsHurt[randomval];
		
		priorityScript.RegisterSound(soundsHurt[randomval].length);

		audio.Play();
	}	
	
	public void PlaySoundJump()
	{
		int randomval = Random.Range(0, soundsJump.Length);
		
		randomVolVals = Random.Range(volumeMin, volumeMax);
		
		audio.pitch = pitchMaster*pitchs[randomval] + Random.Range(pitchMin, pitchMax);
		audio.clip = soundsJump[randomval];
		
		priorityScript.RegisterSound(soundsJump[randomval].length);
		
		audio.Play();
	}	
	
	public void PlaySoundBreathe()
	{

		// Breathing starts only when the source is idle, so it never cuts off a hurt or jump
		// sound; since Update calls this every frame in range, breaths repeat back to back.
		if (!audio.isPlaying){
		
			GameObject player = GameObject.Find("/PlayerCharacter");
		
			if (player.GetComponentInChildren<Magnet>().InitiallyCharged){
				int randomval = Random.Range(0, soundsBreathe.Length);
			
				randomVolVals = Random.Range(volumeMin, volumeMax);
			
				audio.pitch = pitchMaster*pitchs[randomval] + Random.Range(pitchMin, pitchMax);
				audio.clip = soundsBreathe[randomval];
				
				priorityScript.RegisterSound(soundsBreathe[randomval].length);
				
				audio.Play();
			}
		}
	}
	
	
	// Update is called once per frame
	void Update () {
		
		//Volume
		for (int i = 0; i < soundsHurt.Length; i++){
			// If a clip sits in more than one array, the last matching loop sets the volume.
			if (soundsHurt[i] == audio.clip)
				audio.volume = (priorityScript.PrioritizedVolume)*volumeMaster*(volumesHurt[i] + randomVolVals);
		}
		for (int i = 0; i < soundsJump.Length; i++){
			if (soundsJump[i] == audio.clip)
				audio.volume = (priorityScript.PrioritizedVolume)*volumeMaster*(volumesJump[i] + randomVolVals);
		}
		for (int i = 0; i < soundsBreathe.Length; i++){
			if (soundsBreathe[i] == audio.clip)
				audio.volume = (priorityScript.PrioritizedVolume)*volumeMaster*(volumesBreathe[i] + randomVolVals);
		}
		
		GameObject player = GameObject.FindGameObjectWithTag("Player");
			Magnet magnet = player.GetComponentInChildren<Magnet>();
			
			if (magnet.currentDischargePower <= 25 && magnet.currentDischargePower >= 20){
				PlaySoundBreathe();
			}
		
	}
}
