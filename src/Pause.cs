/*
 * Pause menu toggled with the P key: pausing saves and zeroes Time.timeScale and loads mouse
 * sensitivity and brightness from PlayerPrefs, and unpausing restores the scale and writes both
 * values back. OnGUI draws the overlay, two buttons and two sliders, and keeps the camera's
 * control lock and the cursor in step with the pause state. GetSensMultiplier exposes the live
 * sensitivity value to other scripts.
 */
using UnityEngine;

public class Pause : MonoBehaviour {
	public Texture Background;
	public Texture Controls;
	public Texture2D buttonBG; // nappi taustaväri
	public Texture2D buttonBGO; // nappi taustaväri, onko nappi ylitse?
	public Font GUIfont; // nappien kirjasinlaji

	private GUIStyle GUI1style;
	private GUIStyle GUI2style;
	private GUIStyle MouseSensStyle;
	private GUIStyle SliderStyle;
	private GUIStyle ThumbStyle;

	private Rect menuRect; // rect = laatikko
	private Rect levelRect;

	private CameraOrientedCharacterController player;

	private bool isPaused; // paussi on pois päältä tarkistusta varten
	/// <summary>
	/// Holds the scale in effect before pausing, so unpausing and both exit buttons return to it
	/// rather than to 1.
	/// </summary>
	private float timeScale; // aikaskaala ennen paussia

	private float isPausedTime;
	private float isPausedTimeOffset = 0.5f;

	/// <summary>
	/// Returns the current slider value, which is 0.5 until PlayerPrefs or the slider change it.
	/// </summary>
	public float GetSensMultiplier()
	{
		return hSliderValue;
	}
	private float hSliderValue = 0.5f;
	private float brightnessValue = 0.5f;
	public Color ambientDarkest = Color.black;
	public Color ambientLightest = Color.white;
	void Start ()
	{
		float minimum = 0;
		float maximum = 0.2509804f; // = 64 / 255, which is what our lightest ambient light is in Unity's defaults. 64 is also what I use when coloring objects.
		ambientDarkest = new Color(minimum, minimum, minimum);
		ambientLightest = new Color(maximum, maximum, maximum);

		player = GameObject.FindGameObjectWithTag("Player").GetComponent<CameraOrientedCharacterController>();
		GUI1style = new GUIStyle(); // uuden tyylin luonti
		GUI1style.font = GUIfont; // tyylin käyttämän kirjasimen luonti
		GUI1style.fontSize = 25;
		GUI1style.fontStyle = FontStyle.Bold;
		GUI1style.normal.textColor = Color.white; // kirjasimen väri
		GUI1style.alignment = TextAnchor.MiddleCenter; // nappien asento
		GUI1style.normal.background = buttonBG;
		// GUIStyle is a class, so GUI2style and GUI1style are one object; each button sets the
		// background just before it is drawn, which keeps the hover highlights separate.
		GUI2style = GUI1style;
		
		
		MouseSensStyle = new GUIStyle(); // uuden tyylin luonti
		MouseSensStyle.font = GUIfont; // tyylin käyttämän kirjasimen luonti
		MouseSensStyle.fontSize = 25;
		MouseSensStyle.padding.top = 10;
		MouseSensStyle.fontStyle = FontStyle.Bold;
		MouseSensStyle.normal.textColor = Color.white; // kirjasimen väri
		MouseSensStyle.normal.background = buttonBG;
		MouseSensStyle.alignment = TextAnchor.UpperCenter; // nappien (uh... label) asento
	}


	void Update () // pauselle input (p)
	{
		if (Input.GetKeyDown(KeyCode.P))
		{
			// Pausing and unpausing are both ignored while the controller reports that it is not
			// controllable.
			if (!player || player.isControllable)
			{
				isPausedTime = Time.time;

				if (!isPaused) // Jos paussi on pois päältä
				{
					isPaused = true; // Vaihdetaan se täksi
					this.timeScale = Time.timeScale;
					Time.timeScale = 0.0f; // Lopetetaan aika
					if (PlayerPrefs.HasKey("mouseSensitivity"))
					{
						hSliderValue = PlayerPrefs.GetFloat("mouseSensitivity");
					}
					if (PlayerPrefs.HasKey("brightness"))
					{
						brightnessValue = PlayerPrefs.GetFloat("brightness");
					}
				}
				else
				{
					isPaused = false; // Vaihdetaan se pois päältä
					Time.timeScale = this.timeScale; // Aloitetaan aika
					PlayerPrefs.SetFloat("mouseSensitivity", hSliderValue);
					PlayerPrefs.SetFloat("brightness", brightnessValue);
				}
			}
		}
	}

	void OnGUI ()
	{
		if (isPaused) // mikäli paussi on päällä
		{
			//Unlock mouse&cursor
			if(GameObject.FindGameObjectWithTag("Player").GetComponent<ThirdPersonCamera>().controlLock)
			{
				GameObject.FindGameObjectWithTag("Player").GetComponent<ThirdPersonCamera>().controlLock = false;
				Screen.showCursor = true;
			}

			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Background);
			GUI.DrawTexture(new Rect(Screen.width - Controls.width - 20, Screen.height - Controls.height - 20, Controls.width, Controls.height), Controls);

			float buttonWidth = 200; // menu napin leveys
			float buttonHeight = 40; // menu napin korkeus
			float labelHeight = buttonHeight * 2; // labelin korkeus
			float space = 10; // väli nappien välillä

			// The vertical origin centres a block of two buttons, two labels and three gaps: 40*2
			// + 10*3 + 80*2 = 270, so on a 1080 px screen the first button's top sits at 540 - 135
			// = 405.
			menuRect = new Rect(
				Screen.width / 2 - buttonWidth / 2,  // menu napin vaakasijainti ruudulla (keskelle)
				Screen.height / 2 - (buttonHeight * 2 + space * 3 + labelHeight * 2) / 2,  // menu napin pystysijainti ruudulla
				buttonWidth,
				buttonHeight
			);
			// Hover is tested by hand against the rect so the background texture can be swapped
			// before GUI.Button draws it.
			if (menuRect.Contains(Event.current.mousePosition))
			{
				GUI1style.normal.background = this.buttonBGO;
			}
			else
			{
				GUI1style.normal.background = this.buttonBG;
			}
			
			if (GUI.Button (menuRect, "Main Menu", GUI1style)) 
			{
				// Time.timeScale is global and survives scene loads, so it is restored before
				// leaving the paused state.
				Time.timeScale = this.timeScale;
				GameObject respawn = GameObject.FindGameObjectWithTag("RespawnManager");
				if (respawn != null)
				{
					respawn.GetComponent<RespawnManager>().GoToMenu();
				}
				else
				{
					// Without a RespawnManager, the fade callback clears the control lock and
					// loads the menu scene itself.
					CameraFade.StartAlphaFade(Color.black, false, 0.5f, 0.0f, delegate () { GameObject.FindGameObjectWithTag("Player").GetComponent<ThirdPersonCamera>().controlLock = false; 
						Application.LoadLevel("10_InitialMenu"); });
				}
			}
			levelRect = new Rect(
				Screen.width / 2 - buttonWidth / 2, 
				menuRect.y + buttonHeight + space, 
				buttonWidth, 
				buttonHeight
			);
			if (levelRect.Contains(Event.current.mousePosition))
			{
				GUI2style.normal.background = this.buttonBGO;
			}
			else
			{
				GUI2style.normal.background = this.buttonBG;
			}
			if (GUI.Button (levelRect, "Restart Level", GUI2style)) 
			{
				Time.timeScale = this.timeScale;
				GameObject respawn = GameObject.FindGameObjectWithTag("RespawnManager");
				if (respawn != null)
				{
					respawn.GetComponent<RespawnManager>().RestartLevel();
				}
				else
				{
					CameraFade.StartAlphaFade(Color.black, false, 0.5f, 0.0f, delegate () { GameObject.FindGameObjectWithTag("Player").GetComponent<ThirdPersonCamera>().controlLock = false; 
						Application.LoadLevel(Application.loadedLevel); });
				}
			}
			
			// Rows step by buttonHeight + space = 50 from menuRect.y: restart at +50, the
			// sensitivity label at +100, its slider at +150, the brightness label at +190 and its
			// slider at +240.
			levelRect = new Rect(
				Screen.width / 2 - buttonWidth / 2, 
				menuRect.y + 2 * (buttonHeight + space), 
				buttonWidth, 
				labelHeight
			);
			GUI.Label(levelRect, "Sensitivity", MouseSensStyle);
			// Inset 15 px on each side, so the slider is 170 px wide under the 200 px label.
			levelRect = new Rect(
				Screen.width / 2 - buttonWidth / 2 + 15,
				menuRect.y + 3 * (buttonHeight + space),
				buttonWidth - 30,
				buttonHeight
				);
			hSliderValue = GUI.HorizontalSlider(levelRect, hSliderValue, 0.1f, 1f);

			levelRect = new Rect(
				Screen.width / 2 - buttonWidth / 2,
				menuRect.y + 4 * (buttonHeight + space) - space,
				buttonWidth,
				labelHeight
				);
			GUI.Label(levelRect, "Brightness", MouseSensStyle);
			levelRect = new Rect(
				Screen.width / 2 - buttonWidth / 2 + 15,
				menuRect.y + 4 * (buttonHeight + space) + buttonHeight,
				buttonWidth - 30,
				buttonHeight
				);
			brightnessValue = GUI.HorizontalSlider(levelRect, brightnessValue, 0f, 1f);
			// Applied on every GUI pass while paused, so the ambient light follows the slider
			// live; at 0.5 it is half of 64/255, about 0.125 per channel.
			RenderSettings.ambientLight = Color.Lerp(ambientDarkest, ambientLightest, brightnessValue);
		}
		else
		{
			// Outside the pause the camera is re-locked and the cursor hidden, again only when the
			// lock was off.
			if(!GameObject.FindGameObjectWithTag("Player").GetComponent<ThirdPersonCamera>().controlLock)
			{
				Screen.showCursor = false;
				GameObject.FindGameObjectWithTag("Player").GetComponent<ThirdPersonCamera>().controlLock = true;
			}
		}
	}
}
