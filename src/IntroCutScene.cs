/*
 * Defines a narration, which is an audio clip with timed subtitle cues, and runs the intro cut
 * scene. On start the scene marks the intro as done, takes control from the player, queues the
 * intro narration with the NarratorManager and flies the main camera along IntroPath. It ends when
 * the narrator has nothing playing or Return is held, and then hands camera and control back.
 */
using UnityEngine;

public class Narration{
    public AudioClip audio;
    public System.Collections.Generic.List<Subtitle> subs = new System.Collections.Generic.List<Subtitle>();
}

public class Subtitle  
{
	
	/// <summary>
	/// Index of the subtitle text to show; startTime is in seconds after the clip starts.
	/// </summary>
	public int index;
	public float startTime;

    public Subtitle()
    {
    }

    public Subtitle(int index, float startTime)
    {
        this.index = index;
        this.startTime = startTime;
    }
}

public class IntroCutScene : MonoBehaviour
{
	public AudioClip IntroAudio;
	private CameraOrientedCharacterController player;
	private Camera mainCam;
	public float slideTime = 8.0f;
	public float cameraFadeTime = 2.0f;
	private float slideStartTime;
	private Vector3 slideLookTarget;
	private NarratorManager manager;
	public Narration narration;
	
	// Use this for initialization
	void Start ()
	{
	    GameObject go = GameObject.FindGameObjectWithTag("RespawnManager");
		
		// RespawnManager reads this flag to deactivate the IntroCamera object when the level is
		// reloaded.
		if(go != null){
        GameObject.FindGameObjectWithTag("RespawnManager").GetComponent<RespawnManager> ().SetIntroDone ();
		}
		
		player = GameObject.FindGameObjectWithTag ("Player").GetComponent<CameraOrientedCharacterController> ();
        manager = GameObject.FindGameObjectWithTag("NarratorManager").GetComponent<NarratorManager>();
		player.isControllable = false;
		
		if(mainCam == null && Camera.main != null)
			mainCam = Camera.main;

        narration = new Narration();
        narration.audio = IntroAudio;
        
        Subtitle s = new Subtitle();
        s.index = 0; s.startTime = 0;
        narration.subs.Add(s);
        s = new Subtitle();
        s.index = 1; s.startTime = 3.1f;
        narration.subs.Add(s);
        s = new Subtitle();
        s.index = 2; s.startTime = 11;
        narration.subs.Add(s);
        
        manager.AddClipToQue(narration);
		// The camera keeps looking at a point raised by the third-person camera's targetYOffset
		// above the player's starting position.
		slideLookTarget = player.transform.position + new Vector3(0, player.gameObject.GetComponent<ThirdPersonCamera> ().targetYOffset, 0);
		slideStartTime = Time.time;
		
		iTween.MoveTo(mainCam.gameObject, iTween.Hash("path", iTweenPath.GetPath("IntroPath"), "time", slideTime, "looktarget", slideLookTarget, "easetype", "EaseInOutSine"));
		
		player.gameObject.GetComponent<ThirdPersonCamera> ().isEnabled = false;
	}
	
	void Update ()
	{

		// Skipping with Return first stops the narrator, which also empties its queue and stops
		// all tweens, including the camera slide.
		if(!manager.isPlaying() || Input.GetKey(KeyCode.Return))
		{
            if(manager.isPlaying())
            manager.stopCutScene();

            player.gameObject.GetComponent<ThirdPersonCamera>().BakePosition();
			player.gameObject.GetComponent<ThirdPersonCamera> ().isEnabled = true;
            player.isControllable = true;
			gameObject.SetActiveRecursively (false);
			iTween.Stop(this.gameObject);

		}
	}
}
