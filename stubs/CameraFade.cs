// Stand-in for the CameraFade plug-in (not the plug-in itself): a full-screen colour that fades in
// or out over time after a delay, then calls the given action.
using System;
using UnityEngine;

public class CameraFade : MonoBehaviour
{
    private Color color;
    private bool fadeIn;
    private float duration, delay, start;
    private Action onDone;
    private Texture2D texture;

    public static void StartAlphaFade(Color newScreenOverlayColor, bool isFadeIn, float fadeDuration, float fadeDelay = 0, Action onFadeOutDone = null)
    {
        GameObject go = GameObject.Find("CameraFade");
        if (go == null) go = new GameObject("CameraFade");
        CameraFade fade = go.GetComponent<CameraFade>();
        if (fade == null) fade = go.AddComponent<CameraFade>();
        fade.color = newScreenOverlayColor;
        fade.fadeIn = isFadeIn;
        fade.duration = fadeDuration;
        fade.delay = fadeDelay;
        fade.start = Time.time;
        fade.onDone = onFadeOutDone;
    }

    private float Alpha
    {
        get
        {
            float t = duration > 0 ? Mathf.Clamp01((Time.time - start - delay) / duration) : 1;
            return fadeIn ? 1 - t : t;
        }
    }

    void Awake()
    {
        texture = new Texture2D(1, 1);
        texture.name = "CameraFade";
    }

    void Update()
    {
        if (onDone != null && Time.time - start - delay >= duration)
        {
            Action done = onDone;
            onDone = null;
            done();
        }
    }

    void OnGUI()
    {
        if (Alpha <= 0) return;
        GUI.color = new Color(color.r, color.g, color.b, Alpha);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texture);
        GUI.color = Color.white;
    }
}
