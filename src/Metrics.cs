using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The metrics client, one per scene. Each frame it asks every registered tracker whether its data
/// is ready and posts it, with the tracker's name, timestamp and the session id, to the server at
/// ServerAdress + ServerScript.
/// </summary>
public class Metrics : MonoBehaviour {
	public string GameName = "Game";
	public string ServerAdress = "http://127.0.0.1:8090/";
	public string ServerScript = "metrics";

	private static Metrics instance;
	private List<MetricsTracker> trackers = new List<MetricsTracker>();
	private long sessionID = -1;

	public static Metrics GetInstance() {
		if (instance == null)
			instance = FindObjectOfType(typeof(Metrics)) as Metrics;
		return instance;
	}

	public static void PleaseAddMe(MetricsTracker tracker) {
		GetInstance().trackers.Add(tracker);
	}

	/// <summary>
	/// Asks the server for a new session id; data is posted once one has arrived.
	/// </summary>
	public static void GetNewSessionID() {
		Metrics metrics = GetInstance();
		WWWForm form = new WWWForm();
		form.AddField("service", "newsession");
		form.AddField("game", metrics.GameName);
		WWW www = new WWW(metrics.ServerAdress + metrics.ServerScript, form);
		if (www.error != null || !long.TryParse(www.text.Trim(), out metrics.sessionID)) {
			metrics.sessionID = -1;
			Debug.LogError("Metrics: no session id: " + (www.error ?? www.text));
		}
	}

	public static string GetSceneName() {
		return Application.loadedLevelName;
	}

	public static string DecodeBase64(string encoded) {
		return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(encoded));
	}

	void Update() {
		if (sessionID < 0)
			return;
		trackers.RemoveAll(t => t == null);
		foreach (MetricsTracker tracker in trackers) {
			if (!tracker.DataReady)
				continue;
			WWWForm form = new WWWForm();
			form.AddField("service", "track");
			form.AddField("game", GameName);
			form.AddField("level", GetSceneName());
			form.AddField("object", tracker.ObjectName);
			form.AddField("sid", sessionID.ToString());
			form.AddField("tdt", tracker.Timestamp.ToString());
			foreach (KeyValuePair<string, string> item in tracker.Data)
				form.AddField("td_" + item.Key, item.Value);
			WWW www = new WWW(ServerAdress + ServerScript, form);
			if (www.error != null)
				Debug.LogError("Metrics: www error :" + www.error);
		}
	}
}
