/*
 * Collects every LightningSettings in the scene once at Start, then each GUI pass shows a
 * top-right toolbar labelled by list index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Toggle through LightningSettings arcs and set their modifiers via the gui
/// </summary>
public class LightningManager : MonoBehaviour 
{
	private List<LightningSettings> arcs;
	private int selected;

	public void Start()
	{
		arcs = (FindObjectsOfType(typeof(LightningSettings)) as LightningSettings[]).ToList();
	}

	public void OnGUI()
	{
		GUILayout.BeginArea(new Rect(Screen.width - 270, 5, 260, 25));

		var toolbarContent = new List<string>(); 
		foreach(var arc in arcs)
		{			
			toolbarContent.Add("Arc " + arcs.IndexOf(arc));
		}		
		selected = GUILayout.Toolbar(selected, toolbarContent.ToArray());

		GUILayout.EndArea();
		// The selected arc draws its own controls; at least one arc must exist, as this indexes
		// the list every pass.
		arcs[selected].DrawGUI();
	}
}
