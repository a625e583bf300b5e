/*
 * Splash screen that fades in from black, plays an optional movie and intro clip, and draws them
 * full screen over a bottom loading bar. Once Duration has passed and the target scene (menu or
 * logo, chosen by loadMenu) is fully streamed, it fades to black and loads that scene.
 */
using UnityEngine;

public class SplashScreen : MonoBehaviour
{
	public float Duration = 5.0f;
	public MovieTexture Tex = null;
	public Texture StaticTex;
	public Material mat;
	public AudioClip introAudio;
	public Texture load;
	public bool loadMenu;
	private float timeout;
	private bool triggered;

	void Start()
	{
		CameraFade.StartAlphaFade(Color.black, true, 2.0f);
		// With the default 5 s, the switch begins no earlier than 5 s after Start and is followed
		// by a 2 s fade.
		timeout = Time.time + Duration;

		if (Tex != null)
		{
			renderer.material.mainTexture = Tex;
			Tex.Play();
		}

		if (introAudio != null)
		{
			AudioSource.PlayClipAtPoint(introAudio, Vector3.zero);
		}
	}

	void OnGUI()
	{
		if (Tex != null)
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Tex);

		if (StaticTex != null)
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), StaticTex);

		float progress = 0.0f;


		if(loadMenu)
		progress = Application.GetStreamProgressForLevel("10_InitialMenu");
		else
		progress = Application.GetStreamProgressForLevel("00_Logo");


		// The bar is 6 px tall and Screen.width*progress wide, for example 960 px at half progress
		// on a 1920 px screen, and it disappears at 1.
		if (progress != 1.0f)
			GUI.DrawTexture(new Rect(0, Screen.height - 6, Screen.width * progress, 6), load);

		// triggered makes this fire only once; a scene not yet fully streamed at timeout is loaded
		// once it is.
		if (timeout < Time.time && !triggered && progress == 1.0f)
		{
			triggered = true;
			if(loadMenu)
			{
				if (Application.GetStreamProgressForLevel("10_InitialMenu") == 1.0f)
				{
					CameraFade.StartAlphaFade(Color.black, false, 2.0f, 0.0f, delegate () { Application.LoadLevel("10_InitialMenu"); });
				}
			}
			else
			{
				if (Application.GetStreamProgressForLevel("00_Logo") == 1.0f)
				{
					CameraFade.StartAlphaFade(Color.black, false, 2.0f, 0.0f, delegate () { Application.LoadLevel("00_Logo"); });
				}
			}
		}
	}
}
