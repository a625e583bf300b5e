using UnityEngine;

/// <summary>
/// Keeps the main camera behind the player, looking at the player raised by targetYOffset. While
/// controlLock is on, the cursor is locked and the mouse tilts the view.
/// </summary>
public class ThirdPersonCamera : MonoBehaviour {
	public bool isEnabled = true;
	public bool controlLock = false;
	public float targetYOffset = 1.5f;
	public float distance = 5f;
	public float height = 1f;
	public float tiltSpeed = 5f;

	private float tilt;
	private CameraOrientedCharacterController player;
	private Pause pause;

	void Awake() {
		player = GetComponent<CameraOrientedCharacterController>();
	}

	void Start() {
		pause = FindObjectOfType(typeof(Pause)) as Pause;
	}

	void LateUpdate() {
		Screen.lockCursor = controlLock;
		if (!isEnabled)
			return;
		if (controlLock) {
			// The pause menu's sensitivity slider scales the tilt.
			float sensitivity = pause != null ? pause.GetSensMultiplier() : 1f;
			tilt = Mathf.Clamp(tilt - Input.GetAxis("Mouse Y") * tiltSpeed * sensitivity, -30f, 60f);
		}
		BakePosition();
	}

	/// <summary>
	/// Snaps the camera to its place behind the player at once, after a cutscene moved it.
	/// </summary>
	public void BakePosition() {
		Transform cam = Camera.main.transform;
		Vector3 target = transform.position + Vector3.up * targetYOffset;
		Vector3 back = -player.avatarForwardVector.normalized;
		Vector3 side = Vector3.Cross(back, Vector3.up);
		cam.position = target + Quaternion.AngleAxis(tilt, side) * (back * distance) + Vector3.up * height;
		cam.LookAt(target);
	}
}
