/*
 * Draws a full-screen black overlay whose alpha moves linearly over the given seconds, from its
 * value at the moment of the call to 1 for FadeOut or 0 for FadeIn.
 */
using UnityEngine;

/// <summary>
/// A full-screen black fade drawn over the game.
/// </summary>
public class Gui : MonoBehaviour {
	private Texture2D black;
	private float fromAlpha;
	private float toAlpha;
	private float fadeStart;
	private float fadeLength = 1f;

	void Awake() {
		black = new Texture2D(1, 1);
		black.SetPixel(0, 0, Color.black);
		black.Apply();
		black.name = "Fade";
	}

	private float Alpha {
		// Mathf.Lerp clamps its fraction, so the alpha stays at toAlpha once the fade ends. Both
		// alphas start at 0, so nothing is drawn until a fade is asked for.
		get { return Mathf.Lerp(fromAlpha, toAlpha, (Time.time - fadeStart) / fadeLength); }
	}

	public void FadeOut(float seconds) {
		Fade(1f, seconds);
	}

	public void FadeIn(float seconds) {
		Fade(0f, seconds);
	}

	private void Fade(float alpha, float seconds) {
		// Starting from the current alpha means a fade that begins mid-fade continues from where
		// the screen is.
		fromAlpha = Alpha;
		toAlpha = alpha;
		fadeStart = Time.time;
		fadeLength = seconds;
	}

	void OnGUI() {
		if (Alpha <= 0)
			return;
		GUI.color = new Color(0, 0, 0, Alpha);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), black);
		GUI.color = Color.white;
	}
}
