using UnityEngine;

public class fenger : MonoBehaviour {

	public GameObject prefab;
	private GameObject shockwave; //this is the shockwave object

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Spawns only while f, e, n and g are all held.
		if (Input.GetKey ("f")){
		if (Input.GetKey ("e")){
		if (Input.GetKey ("n")){
		if (Input.GetKey ("g")){


		// A destroyed object compares equal to null in Unity, so after w a new one can spawn.
		if (shockwave == null){
			shockwave = (GameObject) Instantiate(prefab, transform.position, Quaternion.identity);
			shockwave.transform.parent = gameObject.transform;//sticks to character by making child of character
			shockwave.transform.rotation = gameObject.transform.rotation;//shockwave will be aligned with character and not static
		}
	}
	}
	}
	}
		if (shockwave != null && Input.GetKey ("w")){
			Destroy (shockwave.gameObject);//destroys shockwave to "disable" it.
		}
	}
}
