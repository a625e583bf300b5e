/*
 * Crossfades two audio sources for the player's magnet drone. Every spawnSpeed seconds the change
 * flag flips, and each frame the favoured source's gain rises by 0.01 while the other's falls.
 * Each source's volume is the SoundPriorityScript factor times volumeMaster times its gain. Clips
 * are picked each frame from the Magnet's charge and mass, and each flip registers the current
 * clip lengths with the priority script.
 */
using UnityEngine;

public class Drone0 : MonoBehaviour
{
	
	public AudioClip[] sounds;
	public AudioSource[] audios;
	/// <summary>
	/// Per-source fade gains, sized to sounds.Length; only indices 0 and 1 are used, and the clip
	/// table below reads sounds up to index 7.
	/// </summary>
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

    private SoundPriorityScript priorityScript;

	void Start (){

        priorityScript = gameObject.GetComponent<SoundPriorityScript>();

		vols = new float[sounds.Length];

        mag = GameObject.Find("/PlayerCharacter/Magnet");
	}
	

	void Update () {

        InterpretedMass charMass = mag.GetComponent<Magnet>().charMass;

        bool charged = mag.GetComponent<Magnet>().IsCharged;

        charged1 = charged;

        bool initCharged = mag.GetComponent<Magnet>().InitiallyCharged;

        // These volumes use last frame's gains, because the gain steps below run after this
        // assignment.
        audios[0].volume = priorityScript.PrioritizedVolume * volumeMaster * vols[0];
        audios[1].volume = priorityScript.PrioritizedVolume * volumeMaster * vols[1];

        prioFactor = priorityScript.PrioritizedVolume;

		if (change)
		{
			if (!audios[0].isPlaying)
			{
				audios[0].Play();
			}
			// The fading source is stopped only once its assigned volume is exactly zero.
			if (audios[1].volume == 0)
			{
				audios[1].Stop();
			}
			// At 0.01 per frame a fade from 0 to 1 takes 100 frames, about 1.7 s at 60 fps, so it
			// fits inside the default 2 s phase.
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

		// nextRun starts at 0, so the first frame with positive time already flips change to
		// false.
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
            // Registers the clips assigned on the previous frame, since clip selection happens
            // further down.
            for (int i = 0; i < Mathf.Min(sounds.Length, audios.Length); ++i )
            {
                if (audios[i].clip != null)
                {
                    priorityScript.RegisterSound(audios[i].clip.length);
                }
            }
		}

        if (!charged)
        {
            audios[0].clip = sounds[6];
            audios[1].clip = sounds[7];
        }

        if (charged)
        {
            if (charMass == InterpretedMass.light)
            {
                audios[0].clip = sounds[0];
                audios[1].clip = sounds[1];
            }
            if (charMass == InterpretedMass.medium)
            {
                audios[0].clip = sounds[2];
                audios[1].clip = sounds[3];
            }
            if (charMass == InterpretedMass.heavy)
            {
                audios[0].clip = sounds[4];
                audios[1].clip = sounds[5];
            }
        }

        // Checked last so it overrides the mass-based choice: without an initial charge both
        // sources lose their clips and nothing is registered on the next flip.
        if (!initCharged)
        {
            audios[0].clip = null;
            audios[1].clip = null;
        }

	}
}
