using UnityEngine;

/// <summary>
/// One lightning arc's modifiers, which LightningManager lets the player set with sliders.
/// </summary>
public class LightningSettings : MonoBehaviour {
	public float amplitude = 1f;
	public float frequency = 5f;
	public float speed = 1f;
	public float width = 0.1f;

	/// <summary>
	/// A labelled slider for each modifier, below the manager's toolbar.
	/// </summary>
	public void DrawGUI() {
		GUILayout.BeginArea(new Rect(Screen.width - 270, 35, 260, 200));
		amplitude = Slider("Amplitude", amplitude, 0f, 5f);
		frequency = Slider("Frequency", frequency, 0f, 20f);
		speed = Slider("Speed", speed, 0f, 5f);
		width = Slider("Width", width, 0f, 1f);
		GUILayout.EndArea();
	}

	private float Slider(string label, float value, float min, float max) {
		GUILayout.Label(label + ": " + value.ToString("0.00"));
		return GUILayout.HorizontalSlider(value, min, max);
	}
}
