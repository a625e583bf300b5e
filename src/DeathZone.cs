using UnityEngine;

/// <summary>
/// Destroys whatever collides with it.
/// </summary>
public class DeathZone : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnCollisionEnter(Collision colli) {
        // Destroys the other object, not this zone.
        Destroy(colli.collider.gameObject);
    }
}
