/*
 * Sets per-layer cull distances on the main camera at startup: 500 for every layer, then inspector
 * values for the layers by fixed index.
 */
using UnityEngine;

public class MainCameraLayerOcclusion : MonoBehaviour 
{
	public float Default = 30;
	public float Metal = 42;
	public float Obstacles = 50;
	public float Chain = 42;
	public float Trigger = 64;
	public float AlmostMetal = 20;
	public float Terrain = 180;
	public float BigObjects = 100;
	public float MediumObjects = 50;
	public float SmallObjects = 25;
	public float SkyObjects = 200;
	
	void Start () 
	{
		float[] distances = new float[32];
		for(int i = 0; i < 32; i++){ distances[i] = 500;}
		distances[0] = Default;
		distances[10] = Metal;
		distances[12] = Obstacles;
		distances[13] = Chain;
		distances[14] = Trigger;
		distances[15] = AlmostMetal;
		distances[16] = Terrain;
		distances[17] = BigObjects;
		distances[18] = MediumObjects;
		distances[19] = SmallObjects;
		
		distances[20] = SkyObjects;
		
		Camera.mainCamera.layerCullDistances = distances;
		// Spherical culling measures distance from the camera position, not along its view axis.
		Camera.mainCamera.layerCullSpherical = true;
	}
	
	void Update(){
		
	}
}
