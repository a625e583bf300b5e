/*
 * Pickup that, on player entry, freezes player control and waits for the target level to finish
 * streaming, then fades to black and loads it. A progress bar is drawn while it waits.
 */
using UnityEngine;

public class LevelLoader : PickUpBase
{
	public string LevelName = "10_InitialMenu";
	private bool isLoading = false;
	public Texture load;
	private bool isTriggered = false;
	protected override void OnPlayerEnter (GameObject player)
	{
		isLoading = true;
		GameObject.FindGameObjectWithTag("Player").GetComponent<CameraOrientedCharacterController>().isControllable = false;
	}
    void Update()
    {
		if(isLoading && Application.GetStreamProgressForLevel(LevelName) == 1 && !isTriggered)
		{	
				CameraFade.StartAlphaFade( Color.black, false, 2,0, () => { 
						Application.LoadLevel(LevelName);
		
				});
                // Keeps the fade and load from being started again on later frames.
                isTriggered = true;
        }
    }
    
	void OnGUI()
	{
		if(isLoading && Application.GetStreamProgressForLevel(LevelName) != 1)
		{	
			float progress = Application.GetStreamProgressForLevel(LevelName);
			// Draws a 6-pixel bar along the bottom edge; at progress 0.5 on a 1280-pixel-wide
			// screen it is 640 pixels wide.
			GUI.DrawTexture(new Rect(0 , Screen.height - 6, Screen.width * progress, 6), load);
		}
	}
}
