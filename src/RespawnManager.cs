/*
 * Keeps respawn state across scene loads: the checkpoint position and rotation, the index of the
 * level it belongs to, and progress flags. On each load the new level index is compared with the
 * stored one. A different index counts as a new stage and takes the level's SpawnPoint; the same
 * index counts as a death and puts the player back at the checkpoint. The flags let a reload skip
 * the intro camera and the witch cut scene, and RestartLevel and GoToMenu reset that state before
 * fading out.
 */
using UnityEngine;

public class RespawnManager : MonoBehaviour
{

	public Vector3 currentPos;
	public Quaternion currentRotation;
	public Transform player;
	/// <summary>
	/// -1 matches no level, so the next load is treated as a new stage.
	/// </summary>
	public int lvlIndex = -1;
	public bool introDone = false;
	public bool witchCutSceneDone = false;
	public bool hasTakenDmg = false;
	public AudioClip respawTheme;
	// Use this for initialization
	void Start ()
	{
		// Only one manager is kept: a scene copy that finds another one already present destroys
		// itself.
		if(GameObject.FindGameObjectsWithTag("RespawnManager").Length > 1){
			Destroy(this.gameObject);
		}
		DontDestroyOnLoad(this.gameObject);
		if (Application.loadedLevel != lvlIndex)
		{
			if (GameObject.FindGameObjectWithTag("SpawnPoint") != null)
			{ 
				Transform spawnpoint = GameObject.FindGameObjectWithTag("SpawnPoint").transform;
				currentPos = new Vector3(spawnpoint.position.x, spawnpoint.position.y, spawnpoint.position.z);
				currentRotation = new Quaternion(spawnpoint.rotation.x, spawnpoint.rotation.y, spawnpoint.rotation.z, spawnpoint.rotation.w);
				
			}
			lvlIndex = Application.loadedLevel;
		}
	}
	void Update(){
		if (Input.GetKeyDown(KeyCode.F))
		{
			Screen.fullScreen = !Screen.fullScreen;
		}
			
	}
	
	void OnLevelWasLoaded(int index)
	{
		// Returning to the menu clears all progress and gives the cursor back.
		if(Application.loadedLevelName == "10_InitialMenu")
		{			
			introDone = false;
			witchCutSceneDone = false;
			hasTakenDmg = false;
			lvlIndex = -1;
			Screen.showCursor = true;
			Screen.lockCursor = false;
		}
		player = GameObject.FindGameObjectWithTag("Player") != null ? GameObject.FindGameObjectWithTag("Player").transform : null;
		if(introDone)
		{
			GameObject go = GameObject.Find("IntroCamera");
			if(go != null)
			{
				go.SetActiveRecursively(false);
			}
		}
		// Once the witch cut scene is done, reloads skip it. Its triggers, the sister and the
		// scene are deactivated, the magnet starts charged with its eyes on, and the falling
		// container is triggered right away.
		if(witchCutSceneDone)
		{
            GameObject[] goTrigger = GameObject.FindGameObjectsWithTag("NarratorTrigger");
            if (goTrigger.Length > 0)
            {
                for (int i = 0; i < goTrigger.Length; i++)
                {
                    goTrigger[i].SetActiveRecursively(false);
                }
            }
            
			player.GetComponentInChildren<Magnet>().InitiallyCharged = true;
			player.GetComponentInChildren<Magnet>().EyesOn();
            GameObject sister = GameObject.FindGameObjectWithTag("Sister");
            if (sister != null)
            {
                sister.SetActiveRecursively(false);
            }

            sister = GameObject.Find("WitchScene");
            if (sister != null)
            {
                sister.SetActiveRecursively(false);
            }

			sister = GameObject.Find("FallingContainerActivator");
			if(sister != null)
			{
				sister.GetComponent<GravityActivator>().TriggerEntered();
			}
		}
		
		    
		if (index != lvlIndex) //start of a new stage
		{
			// The new stage's SpawnPoint becomes the checkpoint; without one, the previous
			// checkpoint is kept.
			if (GameObject.FindGameObjectWithTag("SpawnPoint") != null)
			{ 
				Transform spawnpoint = GameObject.FindGameObjectWithTag("SpawnPoint").transform;
				currentPos = new Vector3(spawnpoint.position.x, spawnpoint.position.y, spawnpoint.position.z);
				currentRotation = new Quaternion(spawnpoint.rotation.x, spawnpoint.rotation.y, spawnpoint.rotation.z, spawnpoint.rotation.w);
				
			}
			lvlIndex = index;
		
		}
		else //you just died
		{
			
			if (player != null)
			{
				player.position = currentPos;
				player.rotation = currentRotation;
			}
			else
			{
				Debug.Log("The player or checkpoint is null");
			}
			
			if(respawTheme != null){
				this.audio.clip = respawTheme;
				// The delay is counted in samples at 44100 Hz, so a 44100 Hz clip starts about one
				// second after the respawn.
				this.audio.Play((ulong)audio.clip.frequency);
			}
		
			
		}
	}
	
	public void RestartLevel(){
		
		
		introDone = false;
		witchCutSceneDone = false;
		hasTakenDmg = false;
		// Resetting lvlIndex makes the reload count as a new stage, so the player starts at the
		// SpawnPoint rather than the last checkpoint. For example, level 3 reloads with index 3,
		// which differs from -1.
		lvlIndex = -1;
		
		iTween.Stop();
		
		CameraFade.StartAlphaFade( Color.black, false, 2,0, () => { 
									Application.LoadLevel(Application.loadedLevel); 
		});
	}
	
	public void GoToMenu(){

		introDone = false;
		witchCutSceneDone = false;
		hasTakenDmg = false;
		
		lvlIndex = -1;
		  iTween.Stop();

            CameraFade.StartAlphaFade(Color.black, false, 2, 0, () =>
            {
                Application.LoadLevel("10_InitialMenu");
            });
	}
	
	/// <summary>
	/// Copies only the checkpoint's position and rotation and leaves lvlIndex unchanged.
	/// </summary>
	public void SetCheckPoint(Transform checkPoint)
	{
		Debug.Log("Setting currentCheckPoint: ");
	    currentPos = new Vector3(checkPoint.position.x, checkPoint.position.y, checkPoint.position.z);
		currentRotation = new Quaternion(checkPoint.rotation.x, checkPoint.rotation.y, checkPoint.rotation.z, checkPoint.rotation.w);
	}
	
	public void SetIntroDone(){
		introDone = true;
	}
    
    
    public void SetWitchCutSceneDone()
    {
        witchCutSceneDone = true;
    }
	
}
