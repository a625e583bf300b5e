/*
 * Plays a sequence of spoken hints once the player enters this trigger. The first hint plays at
 * once, then up to three more follow at timeBetweenHelp intervals through the self-restarting
 * NextHelp coroutine. Update cancels the remaining hints when the player's magnet is neither
 * discharging nor charged. Start expects objects tagged NarratorManager and Player to exist.
 */
using UnityEngine;
using System.Collections;

public class DemagHelper : MonoBehaviour {

    public AudioClip help1;
    public AudioClip help2;
    public AudioClip help3;
    public AudioClip help4;

    public float timeBetweenHelp = 10.0f;
    private Magnet magnet;
    private NarratorManager manager;
    private int incrementer = 1;

	// Use this for initialization
	void Start () {
        manager = GameObject.FindGameObjectWithTag("NarratorManager").GetComponent<NarratorManager>();
        magnet = GameObject.FindGameObjectWithTag("Player").GetComponentInChildren<Magnet>();
	}

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {

						Narration nar = new Narration(); 
						nar.audio = help1;
						nar.subs.Add(new Subtitle(20,0));
						manager.AddClipToQue(nar);
						
						// Disabling the collider makes the hint sequence start only once.
						this.collider.enabled = false;
            StartCoroutine("NextHelp");
        }
    }
	
	// Update is called once per frame
	void Update () {
        if (!magnet.GetDeCharging() && 
            !magnet.IsCharged)
        {
            // Stopping by name halts the pending NextHelp wait, so no further hints are queued.
            StopCoroutine("NextHelp");
        }	
	}

    IEnumerator NextHelp()
    {
        Debug.Log("Coroutine started");
            yield return new WaitForSeconds(timeBetweenHelp);
            if (incrementer == 1)
            {
								Narration nar = new Narration(); 
								nar.audio = help2;
								nar.subs.Add(new Subtitle(21,0));
								manager.AddClipToQue(nar);
            }
            if (incrementer == 2)
            {
								Narration nar = new Narration(); 
								nar.audio = help3;
								nar.subs.Add(new Subtitle(22,0));
								manager.AddClipToQue(nar);
            }
            if (incrementer == 3)
            {
								Narration nar = new Narration();
								nar.audio = help4;
								nar.subs.Add(new Subtitle(28,0));
								manager.AddClipToQue(nar);
            }
            // With incrementer at 1, 2 and 3, the waits queue help2, help3 and help4 at 10, 20 and
            // 30 seconds by default. The chain restarts only while incrementer is at most 2, so
            // help4 ends it.
            if (incrementer <= 2)
            {
                incrementer++;
                StartCoroutine("NextHelp");
            }
    }
}
