/*
 * On each render, refreshes the session list and walks the selected sessions that have loaded data
 * and non-null positions.
 */
using UnityEngine;

public class MetricsPath : MetricsVisualisation {

	void OnRenderObject () {
        CheckForAvailableSessions();

        if (mt.SessionData != null) {
            for (int sessions = 0; sessions < SelectedTrackingSessions.Length; sessions++) {
                if (SelectedTrackingSessions[sessions] && sessions < mt.SessionData.Count) {

                    MetricsTracker.TrackDataSession tds = mt.SessionData[sessions];

                    if (tds.Positions != null) {

                    }
                }
            }
        }
	}

}
