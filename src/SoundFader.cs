/*
 * Swaps which of two sources is current once the current one plays at full volume, then drives the
 * first SoundRandomScript on this object from the Magnet's mass. With mass none it enables that
 * drone and nudges its volumeMaster by 0.01 per frame depending on playback time; with any other
 * mass it fades it down.
 */
using UnityEngine;

public class SoundFader : MonoBehaviour 
{
	public AudioClip light;
	public AudioClip medium;
	public AudioClip heavy;
    public AudioClip impossilbyHeavy;
    public AudioClip demag;
	
	public AudioSource source1;
	public AudioSource source2;
	
	public AudioSource current;
	
	private float fadeTime;
	private float playTime;

    private GameObject mag;
    private InterpretedMass massOfCharacter;

    void Start()
    {
        mag = GameObject.Find("/PlayerCharacter/Magnet");
    }

	void Update () 
	{                  
		// The swap needs volume at or above 1, so a source that never reaches full volume stays
		// current.
		if (current == source1 && source1.isPlaying && source1.volume >= 1) {
			current = source2;
		} else if (current == source2 && source2.isPlaying && source2.volume >= 1) {
			current = source1;
		}

        InterpretedMass charMass = mag.GetComponent<Magnet>().charMass;

        if (charMass == InterpretedMass.none)     //still level
        {
            SoundRandomScript[] drones = GetComponents<SoundRandomScript>();
            drones[0].enabled = true;

            if (drones[0].enabled == true)
            {
                // After the drone's first source passes five seconds, volumeMaster falls by 0.01
                // per frame; Time.time > Time.deltaTime skips the first frame.
                if (drones[0].audios[0].time >= 5 && Time.time > Time.deltaTime && drones[0].volumeMaster >= 0.01f)
                {
                    drones[0].volumeMaster -= 0.01f;
                }

                // Restores volume by 0.01 per frame only while playback is in its first second.
                if (Time.time > Time.deltaTime && drones[0].volumeMaster < 1 && drones[0].audios[0].time < 1)
                {
                    drones[0].volumeMaster += 0.01f;
                }
            }
            
        }

        else 
        {
            SoundRandomScript[] drones = GetComponents<SoundRandomScript>();
            // The test runs before subtracting, so a volumeMaster of 0.005 ends at -0.005.
            if (charMass != InterpretedMass.none && drones[0].enabled == true && Time.time > Time.deltaTime && drones[0].volumeMaster >= 0)
            {
                drones[0].volumeMaster -= 0.01f;
                if (drones[0].volumeMaster <= 0.01f){

                    print("src1 is = " +  drones[0].enabled);
                }
            }
              
        }
        
	}
	
    
}
