using UnityEngine;

/// <summary>
/// Asks Metrics for a new session id in Awake, before other components run Start.
/// </summary>
public class MetricsGetNewSessionID : MonoBehaviour {

	// Use this for initialization
	void Awake () {
        Metrics.GetNewSessionID();
	}
	
	void Start () {
	
	}

    void Update() {
    
    }
}
