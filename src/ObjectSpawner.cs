/*
 * Spawns a random prefab from GameObjects at this object's position and rotation at a fixed rate,
 * turning each copy into a physics body whose scripts are switched off.
 */
using UnityEngine;

public class ObjectSpawner : MonoBehaviour {

    public GameObject[] GameObjects;
    public float ObjectsPerSecond = 1f;
    private float countdownToNextObject = 0f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        if (countdownToNextObject > 0f) {
            countdownToNextObject -= Time.deltaTime;
        } else {
            SpawnRandomObject();
            // With ObjectsPerSecond at 2 the next spawn comes 0.5 s later; at 0 the interval
            // becomes infinite and no further object spawns.
            countdownToNextObject = 1f / ObjectsPerSecond;
        }
	}

    void SpawnRandomObject() {
        if (GameObjects.Length > 0) {
            GameObject go = (GameObject)Instantiate(GameObjects[Random.Range(0,GameObjects.Length)], transform.position, transform.rotation);

            // Every script on the copy and its children is disabled, leaving only physics: a
            // Rigidbody, added if missing, and a BoxCollider if the copy has no collider.
            MonoBehaviour[] scripts  = go.GetComponentsInChildren<MonoBehaviour>();

            foreach(MonoBehaviour mo in scripts){
                mo.enabled = false;
            }

            if (go.GetComponent<Rigidbody>() == null) {
                go.AddComponent<Rigidbody>();
            }

            if (go.GetComponent<Collider>() == null) {
                go.AddComponent<BoxCollider>();
            }

            go.rigidbody.freezeRotation = false;
        }
    }
}
