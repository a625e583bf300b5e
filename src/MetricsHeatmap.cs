using UnityEngine;

/// <summary>
/// Empty component that only requires a MetricsTracker.
/// </summary>
[RequireComponent(typeof(MetricsTracker))]
public class MetricsHeatmap : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
