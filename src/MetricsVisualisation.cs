/*
 * Shared base for metrics views on an object that has a MetricsTracker. It asks the tracker to
 * load sessions and mirrors the loaded sessions into public parallel arrays, which hold
 * per-session info and the selection flags that subclasses read. CheckForAvailableSessions runs
 * from Update, OnGUI and subclasses' rendering, and outside play mode in the editor it also drives
 * the tracker's download polling.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MetricsTracker))]
public class MetricsVisualisation : MonoBehaviour {

    protected MetricsTracker mt;
    public long[] TrackingSessions = new long[0];
    /// <summary>
    /// Index i in every array matches mt.SessionData[i]; subclasses draw only sessions whose flag
    /// here is true.
    /// </summary>
    public bool[] SelectedTrackingSessions = new bool[0];
    public bool[] TrackingSessionsLoaded = new bool[0];
    public int[] TrackingSessionsDataCount = new int[0];
    public float[] TrackingSessionsPlayTime = new float[0];
    public string[] TrackingSessionsTimestamp = new string[0];

    void OnEnable() {
        SetTracker();
    }

	// Use this for initialization
	void Start () {
        SetTracker();
	}

    /// <summary>
    /// Runs from both OnEnable and Start; the null check makes the lookup and the load request
    /// happen once.
    /// </summary>
    private void SetTracker() {
        if (mt == null) {
            mt = gameObject.GetComponent<MetricsTracker>();
            mt.SessionDataWanted();
        }
    }
	
	// Update is called once per frame
	void Update () {
            CheckForAvailableSessions();
	}

    void OnGUI() {
        CheckForAvailableSessions();
    }

    public void CheckForAvailableSessions() {

        if ((Application.isEditor) && !Application.isPlaying) {
            mt.CheckObjectDataRequest();
        }

        if (mt.SessionData == null) {
            Debug.Log("Metrics: No Tracking Sessions found");
            return;
        }
        
          //resize array if needed, also update Index
        if (TrackingSessions.Length < mt.SessionData.Count) {

            //save current state
            int oldLength = TrackingSessions.Length;
            // Session arrays are sized to SessionData and info arrays to SessionsOnServerInfo, yet
            // both are filled by the same index, which assumes an info entry exists for each
            // loaded session.
            long[] sess = new long[mt.SessionData.Count];
            bool[] selSess = new bool[mt.SessionData.Count];
            bool[] loadedSess = new bool[mt.SessionData.Count];
            int[] dataCount = new int[mt.SessionsOnServerInfo.Count];
            float[] playTime = new float[mt.SessionsOnServerInfo.Count];
            string[] time = new string[mt.SessionsOnServerInfo.Count];

            for (int i = 0; i < oldLength; i++) {
                sess[i] = TrackingSessions[i];
                selSess[i] = SelectedTrackingSessions[i];
                loadedSess[i] = TrackingSessionsLoaded[i];
                dataCount[i] = TrackingSessionsDataCount[i];
                playTime[i] = TrackingSessionsPlayTime[i];
                time[i] = TrackingSessionsTimestamp[i];
            }

            //mark old loaded
            for (int i = 0; i < oldLength; i ++) {
                loadedSess[i] = i >= mt.SessionData.Count ? false : true;
            }

            //insert new array items
            for (int i = oldLength; i < mt.SessionData.Count; i++) {
                long sid = mt.SessionData[i].id;
                sess[i] = sid;
                // New sessions start unselected, so nothing is drawn until one is ticked; earlier
                // selections are copied over unchanged.
                selSess[i] = false;
                loadedSess[i] = true;
                dataCount[i] = mt.SessionsOnServerInfo[i].DataCount;
                playTime[i] = mt.SessionsOnServerInfo[i].Playtime;
                time[i] = mt.SessionsOnServerInfo[i].Timestamp;
            }

            TrackingSessionsLoaded = loadedSess;
            TrackingSessions = sess;
            SelectedTrackingSessions = selSess;
            TrackingSessionsDataCount = dataCount;
            TrackingSessionsPlayTime = playTime;
            TrackingSessionsTimestamp = time;
        } else {
            for (int i = 0; i < TrackingSessionsLoaded.Length; i++) {
                TrackingSessionsLoaded[i] = i >= mt.SessionData.Count ? false : true;
            }
        }
    }
}
