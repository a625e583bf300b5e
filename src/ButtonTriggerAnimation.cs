/*
 * Menu button driven by mouse events: hovering toggles a child Projector as a highlight, and
 * releasing plays menuSound, then plays the animation named by AnimationOnMainCamera on the main
 * camera or on cans, with language buttons also storing a LANG preference.
 */
using UnityEngine;

public class ButtonTriggerAnimation : MonoBehaviour 
{
	public bool language;
	public string AnimationOnMainCamera = string.Empty;
	public GameObject cans;
	public AudioClip menuSound;
	private AudioSource audios;

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	void OnMouseEnter()
	{
		GetComponentInChildren<Projector>().enabled = true;
	}

	void OnMouseExit()
	{
		GetComponentInChildren<Projector>().enabled = false;
	}

	void OnMouseUp()
	{
		if (menuSound.name == "reward1")
		{
			AudioSource.PlayClipAtPoint(menuSound, Vector3.one);
		}
		else
		{
			audios = GameObject.Find("/Menu/Cans").audio;
			audios.PlayOneShot(menuSound, 0.1f);
		}
		// A "Play" clip name also silences the main camera's audio.
		if(AnimationOnMainCamera == "Play")
		{
			GameObject obj = GameObject.FindGameObjectWithTag("MainCamera");
			obj.audio.volume = 0;
		}
			
		if (!language)
		{
			Camera.mainCamera.GetComponent<Animation>().Play(AnimationOnMainCamera);
		}
		else if(language)
		{
			cans.GetComponent<Animation>().Play(AnimationOnMainCamera);
			// Any clip name other than "Danish" stores ENG.
			if(AnimationOnMainCamera == "Danish")
			{
				PlayerPrefs.SetString("LANG", "DAN");
			}
			else
			{
				PlayerPrefs.SetString("LANG", "ENG");
			}
		}
		PlayerPrefs.Save();
	}
}
