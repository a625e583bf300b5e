using UnityEngine;

/// <summary>
/// Attaches an instance of prefab as a child at start so it moves with this object.
/// </summary>
public class SoundPrefabControl : MonoBehaviour {

    public GameObject prefab;

	// Use this for initialization
	void Start () {
        GameObject instance = (GameObject)Instantiate(prefab, transform.position, Quaternion.identity);
        // Parented after creation, so it keeps its world position and identity rotation.
        instance.transform.parent = gameObject.transform;
	}
	
	// Update is called once per frame
	void Update () {
	    
	}
}
