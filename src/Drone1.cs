/*
 * Runs the same timed two-source crossfade and priority registration as the player drone, but
 * picks clips from the CraneMagnet on this same object. Both sources always get the same clip:
 * sounds[0] while inRange is true, sounds[1] otherwise. Volumes combine the priority factor,
 * volumeMaster and the per-source gain that steps by 0.01 each frame.
 */
using UnityEngine;

public class Drone1 : MonoBehaviour
{
	public AudioClip[] sounds;
	public AudioSource[] audios;
	private float[] vols;
	private float[] pits;

	//Referenced Variables
	public float nextRun = 0;
	//inspector var
	public float spawnSpeed = 2f;
	public float volumeMaster = 1f;
	//misc
	private float plus = .01f;
	private float minus = -.01f;
	private bool change = true;

    public float prioFactor;

    public bool charged1;

    private GameObject mag;
    private GameObject craneMag;

    private SoundPriorityScript priorityScript;

	void Start (){

        priorityScript = gameObject.GetComponent<SoundPriorityScript>();

		vols = new float[sounds.Length];

        mag = GameObject.Find("/PlayerCharacter/Magnet");
        // The CraneMagnet is read from this object itself, so it must carry that component.
        craneMag = gameObject;
	}
	

	void Update () {

        InterpretedMass charMass = mag.GetComponent<Magnet>().charMass;

        bool charged = mag.GetComponent<Magnet>().IsCharged;
        bool inRange = craneMag.GetComponent<CraneMagnet>().inRange;

        // Gains here come from the previous frame; the steps below change them afterwards.
        audios[0].volume = priorityScript.PrioritizedVolume * volumeMaster * vols[0];
        audios[1].volume = priorityScript.PrioritizedVolume * volumeMaster * vols[1];

        prioFactor = priorityScript.PrioritizedVolume;

		if (change)
		{
			if (!audios[0].isPlaying)
			{
				audios[0].Play();
			}
			if (audios[1].volume == 0)
			{
				audios[1].Stop();
			}
			if (vols[0] < 1)
			{
				vols[0] = vols[0] + plus;
			}
			if (vols[1]>0)
			{
				vols[1] = vols[1] + minus;
			}
		}
		if (!change)
		{
			if (!audios[1].isPlaying)
			{
				audios[1].Play();
			}
			if (audios[0].volume == 0)
			{
				audios[0].Stop();
			}
			if (vols[1] < 1)
			{
				vols[1] = vols[1] + plus;
			}
			if (vols[0]>0)
			{
				vols[0] = vols[0] + minus;
			}
		}		

		// Each flip reverses which source fades in; with spawnSpeed 2 the phases switch roughly
		// every 2 s.
		if(Time.time > nextRun)
		{
			nextRun = Time.time + spawnSpeed;
			if (change)
			{
				change = false;
			}
			else
			{
				change = true;
			}

            // Clip lengths are those set on the previous frame, as the inRange choice comes after
            // this loop.
            for (int i = 0; i < Mathf.Min(sounds.Length, audios.Length); ++i )
            {
                if (audios[i].clip != null)
                {
                    priorityScript.RegisterSound(audios[i].clip.length);
                }
            }
		}

        // Since both sources share one clip, the crossfade blends a clip with itself.
        if (!inRange)
        {
            audios[0].clip = sounds[1];
            audios[1].clip = sounds[1];
        }

        if (inRange)
        {
            audios[0].clip = sounds[0];
            audios[1].clip = sounds[0];    
        }

	}
}
