/*
 * Plays queued narrations one at a time on this object's AudioSource, in the order they were
 * added. Each narration's subtitles are shown through the sibling Subs component as their start
 * times pass. Callers queue narrations directly or after a delay, and stopCutScene clears
 * everything at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NarratorManager: MonoBehaviour {
    
    List<Narration> que = new List<Narration>();
    Narration playing;
    int subIncrementer = 0;
    float subStartTime = 0.0f;
    
    int adding = 0;
    
    
    Subs s;
	// Use this for initialization
	void Start () 
    {
        s = GetComponent<Subs>();
        
        s.onTextOver += new Subs.TextOver(SubDone);
	
	}
    
    void SubDone()
    {
    }
	
	// Update is called once per frame
	void Update () 
    {
        
        // A new narration starts only after the previous clip has finished, and the subtitle
        // cursor and clock restart with it.
        if (que.Count > 0 && !audio.isPlaying)
        {
            subIncrementer = 0;
            subStartTime = Time.time;
            audio.clip = que[0].audio;
            audio.Play();
            playing = que[0];
            que.RemoveAt(0);
        }
        else if(!audio.isPlaying)
        {
            playing = null;
            s.StopSubs();
        }
        if (playing != null)
        {
            if(playing.subs.Count > subIncrementer)
            {
                // At most one cue advances per frame. With cues at 0, 3.1 and 11 s, the second
                // replaces the first on the first frame after 3.1 s.
                if ((Time.time - subStartTime) >  playing.subs[subIncrementer].startTime)
                {
                    s.StopSubs();
                    s.PrintSubs(playing.subs[subIncrementer].index);
                    ++subIncrementer;
                }
            }
        
        
        }
	}
    
    public void AddClipToQue(Narration nar)
    {
        if (nar != null)
            que.Add(nar);
    }
    
    public void AddClipToQueWithDelay(Narration nar, float delay)
    {
        StartCoroutine(delayedAddClip(nar, delay));
    }
    
     public void AddClipToQue( AudioClip clip)
    {
		if (clip != null)
		{
			Narration nar = new Narration();
			nar.audio = clip;
            que.Add(nar);
		}
    }
    
    IEnumerator delayedAddClip(Narration n, float delay)
    {
        adding++;
        yield return new WaitForSeconds(delay);
        if (n != null)
            que.Add(n);
        adding--;
    }
    
    /// <summary>
    /// True while any delayed add is still waiting, so callers can tell the queue is about to grow.
    /// </summary>
    public bool IsAdding(){return adding > 0;}
    
    public bool isPlaying()
    {
        return !(playing == null);
    }
    
    public void stopCutScene()
    {
        if(isPlaying())
        {
            audio.Stop();
            playing = null;
        }
        s.StopSubs();
        // Delayed adds that are still waiting are not cancelled and will land in the emptied
        // queue.
        que.Clear();
        iTween.Stop();
    }
}
