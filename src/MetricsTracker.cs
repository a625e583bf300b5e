/*
 * Records an object's transform and custom values during play, and in the editor or on request
 * downloads that object's recorded sessions from the metrics server. In play mode the object
 * registers with Metrics. A caller first reads DataReady, which stamps the time and stores
 * position, velocity and orientation once the interval has run out. It then reads Data, which
 * hands over the collected key-value pairs and restarts the interval. Loading is a polled state
 * machine: CheckObjectDataRequest fetches the session list, then fetches one session's data at a
 * time and parses each reply into SessionData.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class MetricsTracker : MonoBehaviour {

    /// <summary>
    /// Kind of an extra tracked field; bool values are loaded as String.
    /// </summary>
    [System.Serializable]
    public enum TrackingDataType {
        String,
        Integer,
        Float,
        Vector3
    }

    [System.Serializable]
    public struct TrackData {
        public string Name;
        public TrackingDataType Type;
        public string[] StringData;
        public int[] IntegerData;
        public float[] FloatData;
        public Vector3[] Vector3Data;
    }

    /// <summary>
    /// One downloaded session. Each per-sample array comes from its own server row, so nothing here
    /// ensures the arrays have equal length.
    /// </summary>
    [System.Serializable]
    public struct TrackDataSession {
        public long id;
        public float[] TimeStamps;
        public Vector3[] Positions;
        public Vector3[] Velocities;
        public Vector3[] Orientations;
        public TrackData[] Other;
    }

    public bool TrackVelocity = false;
    public bool TrackOrientation = false;
    /// <summary>
    /// Seconds between samples in play mode.
    /// </summary>
    public float TrackInterval = 0.1f;
    public bool TrackPosition = true;

    private string objectName = string.Empty;

    /// <summary>
    /// Starts true, so the first poll after SessionDataWanted fetches the session list.
    /// </summary>
    private bool refreshSessionList = true;

    public List<TrackDataSession> SessionData = new List<TrackDataSession>();

    private List<long> sessionsOnServer = new List<long>();
    public List<SessionInfo> SessionsOnServerInfo = new List<SessionInfo>();
    /// <summary>
    /// Ids of sessions already requested. An id is added when its request is sent, not when the
    /// reply arrives.
    /// </summary>
    public List<long> sessionsLoaded = new List<long>();
    /// <summary>
    /// Created only in GameAwake. Keys carry a type prefix such as flt_, and every value is stored
    /// as text.
    /// </summary>
    private Dictionary<string, string> trackingData;
    /// <summary>
    /// Counts down during play; a sample is due once it reaches zero or below.
    /// </summary>
    private float intervalCountdown;
    private float timestamp;
    private bool sessionListRefreshed = false;
    /// <summary>
    /// Read once in Awake, this flag decides whether Update samples data or polls downloads.
    /// </summary>
    private bool inGame = true;
    private bool waitingForSessionList = false;
    private bool waitingForObjectData = false;
    
    private WWW wwwSessionList;
    private WWW wwwObjectData;

    private bool checkForNewObjectData = false;
    private bool loadSessionData = false;

    public struct SessionInfo {
        public long ID;
        public string Timestamp;
        public float Playtime;
        public int DataCount;
    }

	void Awake () {
        inGame = Application.isPlaying;

        if (inGame) {
            GameAwake();
        } else {
            EditorAwake();
        }
    }

    void GameAwake() {
        trackingData = new Dictionary<string, string>();
        intervalCountdown = TrackInterval;

        if (objectName == string.Empty) {
            objectName = gameObject.name;
        }
    }

    void EditorAwake() {
        if (objectName == string.Empty) {
            objectName = gameObject.name;
        }
    }
	
    void Start() {
        if (inGame) {
            GameStart();
        }
    }

    void GameStart() {
        Metrics.PleaseAddMe(this);
    }

	void Update () {
        if (inGame) {
            GameUpdate();
        } else {
            EditorUpdate();
        }
	}

    /// <summary>
    /// Stops decrementing at zero or below, so the countdown stays expired until the Data getter
    /// restarts it.
    /// </summary>
    void GameUpdate() {
        if (intervalCountdown > 0f) {
            intervalCountdown -= Time.deltaTime;
        }
    }

    void EditorUpdate() {
        CheckObjectDataRequest();
    }

    /// <summary>
    /// Also polled from rendering and GUI so downloads keep progressing in the editor, where Update
    /// runs only when something changes.
    /// </summary>
    void OnRenderObject() {
        CheckObjectDataRequest();
    }

    void OnGUI() {
        CheckObjectDataRequest();
    }

    /// <summary>
    /// Each call advances each stage by at most one step and never blocks on the network.
    /// </summary>
    public void CheckObjectDataRequest() {
        // Needs both a refresh request and a viewer that asked for data through SessionDataWanted.
        if (refreshSessionList && loadSessionData) {
            refreshSessionList = false;
            FetchObjectSessionsFromServer();
        }

        if (waitingForObjectData) {
            if (wwwObjectData != null) {
                if (wwwObjectData.isDone) {

                    // Clearing the wait flag after parsing lets the last stage of this same call
                    // request the next session.
                    EvaluateWWWObjectData();

                    waitingForObjectData = false;
                }
            }
        }

        if (waitingForSessionList) {
            if (wwwSessionList != null) {
                if (wwwSessionList.isDone) {
                    EvaluateWWWSessionList();
                    waitingForSessionList = false;
                }
            }
        }

        if (checkForNewObjectData && !waitingForObjectData) {
            bool allLoaded = true;
            // allLoaded turns false at the first id not yet requested, so at most one request goes
            // out per call. checkForNewObjectData stays set until a pass finds nothing left to
            // request.
            foreach (long sid in sessionsOnServer) {
                if (allLoaded && !sessionsLoaded.Contains(sid)) {
                    allLoaded = false;
                    FetchObjectDataFromServer(sid);
                    //check max 1 per frame
                    sessionsLoaded.Add(sid);
                }
            }
            checkForNewObjectData = !allLoaded;
        }
    }

    /// <summary>
    /// Called by visualisations; without this call the session list is never fetched.
    /// </summary>
    public void SessionDataWanted() {
        loadSessionData = true;
    }

    /// <summary>
    /// Reading this property has side effects. When a sample is due, it sets Timestamp and writes
    /// pos, vel and ori into the pending data. It returns false and stores nothing until the
    /// interval elapses, then returns true on every read until Data resets the countdown.
    /// </summary>
    public bool DataReady {
        get {
            bool readyPositionData = false;

            if (intervalCountdown <= 0f) {
                if (TrackPosition || TrackOrientation || TrackVelocity || trackingData.Count > 0) {
                    readyPositionData = true;
                    timestamp = Time.timeSinceLevelLoad;
                }
            }

            if (readyPositionData) {
                if (TrackPosition) {
                    StorePos();
                }

                if (TrackVelocity) {
                    StoreVel();
                }

                if (TrackOrientation) {
                    StoreOri();
                }
            }

            return readyPositionData;
        }

    }

    /// <summary>
    /// Hands over the pending dictionary, starts a fresh one and restarts the interval, so each
    /// value is delivered once. Read it after DataReady has returned true.
    /// </summary>
    public Dictionary<string, string> Data {
        get {
            Dictionary<string, string> items = trackingData;
            trackingData = new Dictionary<string, string>();
            intervalCountdown = TrackInterval;
            return items;
        }
    }

    public string ObjectName {
        get {
            return objectName;
        }
    }

    public float Timestamp {
        get {
            return timestamp;
        }
    }

    /// <summary>
    /// Overwrites by key, so several values stored under one name within an interval keep only the
    /// last.
    /// </summary>
    private void Store(string variableName, string variableValue) {
        trackingData[variableName] = variableValue;
    }

    public void StoreValue(string variableName, string variableValue) {
        Store("str_" + variableName, variableValue);
    }

    public void StoreValue(string variableName, float variableValue) {
        Store("flt_" + variableName, variableValue.ToString());
    }

    public void StoreValue(string variableName, int variableValue) {
        Store("int_" + variableName, variableValue.ToString());
    }

    public void StoreValue(string variableName, bool variableValue) {
        Store("bol_" + variableName, variableValue.ToString());
    }

    public void StoreValue(string variableName, Vector3 variableValue) {
        // Vectors are written as x_y_z, the same shape MakeVectorList splits on load.
        Store("vec_" + variableName, variableValue.x.ToString() + "_" + variableValue.y.ToString() + "_" + variableValue.z.ToString());
    }

    private void StorePos() {
        Vector3 pos = transform.position;
        Store("pos", pos.x.ToString() + "_" + pos.y.ToString() + "_" + pos.z.ToString());
    }

    private void StoreVel() {
        // Without a rigidbody, that sample gets no vel entry.
        if (transform.rigidbody != null) {
            Vector3 vel = transform.rigidbody.velocity;
            Store("vel", vel.x.ToString() + "_" + vel.y.ToString() + "_" + vel.z.ToString());
        }
    }

    private void StoreOri() {
        Vector3 ori = transform.forward;
        Store("ori", ori.x.ToString() + "_" + ori.y.ToString() + "_" + ori.z.ToString());
    }

    /// <summary>
    /// Only flags a refresh. The list is fetched on the next poll, and only if SessionDataWanted
    /// has been called.
    /// </summary>
    public void OrderTrackingData() {
        if(!waitingForObjectData){
            refreshSessionList = true;
        }
    }

    /// <summary>
    /// checkForNewObjectData clears once the last session has been requested, so the newest reply
    /// can still be pending when this returns true.
    /// </summary>
    public bool TrackingDataReady() {
        return sessionListRefreshed && !checkForNewObjectData;
    }

    /// <summary>
    /// Posts a form request for one session's data; CheckObjectDataRequest picks up the reply once
    /// it is done.
    /// </summary>
    public void FetchObjectDataFromServer(long sid) {

        WWWForm form = new WWWForm();

        form.AddField("service", "objectdata");
        form.AddField("game", Metrics.GetInstance().GameName);
        form.AddField("level", Metrics.GetSceneName());
        form.AddField("object", objectName);
        form.AddField("sid", sid.ToString());
        string posturl = Metrics.GetInstance().ServerAdress + Metrics.GetInstance().ServerScript;

        wwwObjectData = new WWW(posturl, form);

        waitingForObjectData = true;
    }

    /// <summary>
    /// Clears sessionListRefreshed so TrackingDataReady reports false until the new list has been
    /// evaluated.
    /// </summary>
    public void FetchObjectSessionsFromServer() {
        sessionListRefreshed = false;

        WWWForm form = new WWWForm();

        form.AddField("service", "objectsessions");
        form.AddField("game", Metrics.GetInstance().GameName);
        form.AddField("level", Metrics.GetSceneName());
        form.AddField("object", objectName);

        string posturl = Metrics.GetInstance().ServerAdress + Metrics.GetInstance().ServerScript;
        Debug.Log("Metrics: calling server for data: " + posturl);
        wwwSessionList = new WWW(posturl, form);

        waitingForSessionList = true;
    }

    /// <summary>
    /// Rows are split by ';' and each row holds a name followed by comma-separated values passed
    /// through Metrics.DecodeBase64. The sid row sets the id, tdt sets the timestamps, td_pos,
    /// td_vel and td_ori set the transform samples, and any other td_ row becomes an extra field.
    /// Rows with other names are ignored.
    /// </summary>
    private void EvaluateWWWObjectData() {
        string[] rows = wwwObjectData.text.Split(';');

        TrackDataSession tds;
        tds = new TrackDataSession();

        List<TrackData> otherData = new List<TrackData>();
        //start at 1 for initial http response data: includes OK as first value
        for (int i = 1; i < rows.Length; i++) {

            if (rows[i] != string.Empty) {
                string[] items = rows[i].Split(',');

                if (items.Length > 0) {

                    string name = items[0];

                    if (name == "sid") {
                        string sid = Metrics.DecodeBase64(items[1]);
                        tds.id = long.Parse(sid);
                    }

                    if (name == "tdt") {
                        tds.TimeStamps = MakeFloatList(items);
                    }
                    else if (name == "td_pos") {
                        tds.Positions = MakeVectorList(items);
                    }
                    else if (name == "td_vel") {
                        tds.Velocities = MakeVectorList(items);
                    }
                    else if (name == "td_ori") {
                        tds.Orientations = MakeVectorList(items);
                    }
                    else if (name.StartsWith("td_")) {
                        // Drops the seven-character prefix, so td_flt_speed becomes speed.
                        string strippedName = name.Substring(7);
                        TrackData td;
                        td = new TrackData();
                        td.Name = strippedName;
                        // Bools come back as their "True" or "False" text.
                        if (name.StartsWith("td_str_") || name.StartsWith("td_bol_")) {
                            td.Type = TrackingDataType.String;
                            td.StringData = MakeStringList(items);
                        } else if (name.StartsWith("td_int_")) {
                            td.Type = TrackingDataType.Integer;
                            td.IntegerData = MakeIntList(items);
                        } else if (name.StartsWith("td_flt_")) {
                            td.Type = TrackingDataType.Float;
                            td.FloatData = MakeFloatList(items);
                        } else if (name.StartsWith("td_vec_")) {
                            td.Type = TrackingDataType.Vector3;
                            td.Vector3Data = MakeVectorList(items);
                        }

                        // Added even when the type tag is not recognised; such a field keeps the
                        // default String type with no data.
                        otherData.Add(td);
                    }
                }
            }
        }

        tds.Other = new TrackData[otherData.Count];
        for (int i = 0; i < tds.Other.Length; i++){
            tds.Other[i] = otherData[i];
        }

        // Appended in the order replies arrive, which matches the request order because only one
        // request runs at a time.
        SessionData.Add(tds);
    }

    private void EvaluateWWWSessionList() {
        
        // On a network error the lists stay unchanged and sessionListRefreshed stays false, so no
        // session data is fetched.
        if (wwwSessionList.error != null) {
            Debug.LogError("Metrics: www error :" + wwwSessionList.error);
            return;
        }

        Debug.Log("Metrics: received object sessions list: " + wwwSessionList.text);

        // Each entry reads id:count:playtime:timestamp, and the timestamp is passed through
        // Metrics.DecodeBase64. An entry whose id does not parse is skipped. An entry whose count
        // or playtime fails to parse is still queued for download but gets no info entry.
        string[] sessions = wwwSessionList.text.Split(',');

        for (int i = 0; i < sessions.Length; i++) {
            string[] s = sessions[i].Split(':');
            string sessionString = s[0];
            if (sessionString != string.Empty) {
                long sid = -1;
                if (long.TryParse(sessionString, out sid)) {
                    if (!sessionsOnServer.Contains(sid)) {
                        sessionsOnServer.Add(sid);
                    }

                    int amount = -1;
                    float playtime = -1;
                    if (int.TryParse(s[1], out amount)
                        && float.TryParse(s[2], out playtime)
                    ) {
                        SessionInfo si;
                        si = new SessionInfo();
                        si.ID = sid;
                        si.DataCount = amount;
                        si.Playtime = playtime;
                        si.Timestamp = Metrics.DecodeBase64(s[3]);

                        // Matched by ID, so a session whose numbers changed is not listed twice and
                        // the list stays parallel to SessionData.
                        if (!SessionsOnServerInfo.Exists(known => known.ID == sid)) {
                            SessionsOnServerInfo.Add(si);
                        }
                    }
                }
            }
        }

        // Setting checkForNewObjectData starts the downloads, one per poll.
        sessionListRefreshed = true;
        checkForNewObjectData = true;
    }

    /// <summary>
    /// Item 0 is the row name, so each of these lists has one entry fewer than items.
    /// </summary>
    private string[] MakeStringList(string[] items) {
        string[] output = new string[items.Length - 1];

        for (int i = 0; i < output.Length; i++) {
            output[i] = Metrics.DecodeBase64(items[i+1]);
        }

        return output;
    }

    /// <summary>
    /// Values that fail to parse become 0 and are reported together in a single warning.
    /// </summary>
    private float[] MakeFloatList(string[] items) {
        bool hasErrors = false;
        string errors = string.Empty;
        float[] output = new float[items.Length - 1];
        for (int i = 0; i < output.Length; i++) {
            float value = 0f;
            if (!float.TryParse(Metrics.DecodeBase64(items[i + 1]), out value)) {
                hasErrors = true;
                errors += Metrics.DecodeBase64(items[i + 1]);
            }
            output[i] = value;
        }
        if (hasErrors) {
            Debug.LogWarning("Metrics: received malformed data from server : : ''" + errors + "''");
        }
        return output;
    }

    private int[] MakeIntList(string[] items) {
        bool hasErrors = false;
        string errors = string.Empty;
        int[] output = new int[items.Length - 1];
        for (int i = 0; i < output.Length; i++) {
            int value = 0;
            if (!int.TryParse(Metrics.DecodeBase64(items[i + 1]), out value)) {
                hasErrors = true;
                errors += Metrics.DecodeBase64(items[i + 1]);
            }

            output[i] = value;
        }
        if (hasErrors) {
            Debug.LogWarning("Metrics: received malformed data from server: ''" + errors + "''");
        }
        return output;
    }

    /// <summary>
    /// An empty value becomes Vector3.zero without a warning; a value without exactly three parts
    /// also becomes zero and is reported.
    /// </summary>
    private Vector3[] MakeVectorList(string[] items) {
        bool hasErrors = false;
        string errors = string.Empty;
        Vector3[] output = new Vector3[items.Length - 1];
        for (int i = 0; i < output.Length; i++) {
            string decoded = Metrics.DecodeBase64(items[i+1]);
            Vector3 value = Vector3.zero;
            if (decoded != string.Empty) {
                string[] xyz = decoded.Split('_');
                if (xyz.Length == 3) {
                    float x;
                    if (!float.TryParse(xyz[0], out x)) {
                        hasErrors = true;
                    }
                    float y;
                    if (!float.TryParse(xyz[1], out y)) {
                        hasErrors = true;
                    }
                    float z;
                    if (!float.TryParse(xyz[2], out z)) {
                        hasErrors = true;
                    }

                    value = new Vector3(x, y, z);
                } else {
                    hasErrors = true;
                    errors += decoded;
                }
                
            }
            output[i] = value;
        }
        if (hasErrors) {
            Debug.LogWarning("Metrics: received malformed data from server: ''" + errors +"''");
        }
        return output;
    }
}
