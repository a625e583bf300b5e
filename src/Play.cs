/*
 * Plays the Danish animation on cans when the saved LANG preference is DAN, and fades in from
 * black. Once play is true and level 20_Level_1 has fully streamed, it fades to black and loads
 * that level.
 */
using UnityEngine;

public class Play : MonoBehaviour {

    public bool play = false;
    public GameObject cans;
    public Texture load;
    private Subs s;

    void Start()
    {
        if (PlayerPrefs.GetString("LANG") == "DAN")
        {
            cans.GetComponent<Animation>().Play("Danish");
        }
        CameraFade.StartAlphaFade(Color.black, true, 2);
    }

    void Update()
    {
        if (play)
        {
            if (Application.GetStreamProgressForLevel("20_Level_1") == 1)
            {
                // Cleared before the fade starts so the fade and the load are started once, not
                // every frame.
                play = false;
                CameraFade.StartAlphaFade(Color.black, false, 1, 0, () => {
                    Application.LoadLevel("20_Level_1");
                });
            }
        }
    }

    void OnGUI()
    {
        if (Application.GetStreamProgressForLevel("20_Level_1") != 1)
            GUI.DrawTexture(new Rect(0, Screen.height - 6, Screen.width * Application.GetStreamProgressForLevel("20_Level_1"), 6), load);

    }


}
