using UnityEngine;

public class ChainLink : MonoBehaviour {
	
	Chain chain;
	// Use this for initialization
	void Start () {
		
		// Expects the Chain on the root of this hierarchy.
		chain = transform.root.GetComponent<Chain>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnCollisionStay(Collision collision)
	{
		if(collision.gameObject.layer != LayerMask.NameToLayer("Chain"))
		return;
		
	}
}
