/*
 * Starts this object's Animation when the switch turns on and stops it through StopSequence.
 * ProduceCans charges the magnet and spawns numberOfPieces random prefabs around it. ReleaseCans
 * discharges the magnet.
 */
using UnityEngine;

public class CanProducer : SwitchReceiverBase {
    public GameObject[] pieces;
    public int numberOfPieces;
    public CraneMagnet magnet;
    public float range=0.1f;
    public Vector3 scale=Vector3.one;
	// Use this for initialization
	override protected void Start () {
        base.Start();
	}
	
	// Update is called once per frame
	void Update () {
	}
    public override void OnSwitchOff() {
        print("x Exit");
    }
    public override void OnSwitchOn() {
        print("aaaa");
        GetComponent<Animation>().Play();
    }
    public void StopSequence() {
        GetComponent<Animation>().Stop(); 
    }
    public void ProduceCans(){
        magnet.Charge();
        for (int i=0; i<numberOfPieces;i++){
            // Integer Random.Range excludes its maximum, so any element of pieces can be picked.
            int j=Random.Range(0,pieces.Length);
            // Each axis gets its own offset in [-range, range], so with range 0.1 the pieces land
            // inside a 0.2-unit cube centred on the magnet, all taking this producer's rotation.
            GameObject go2=(GameObject)Instantiate(pieces[j],magnet.transform.position+Vector3.up*range*Mathf.Lerp(-1,1,Random.value)+Vector3.left*range*Mathf.Lerp(-1,1,Random.value)+Vector3.forward*range*Mathf.Lerp(-1,1,Random.value),transform.rotation);
            go2.transform.localScale=scale;
        }
    }
    public void ReleaseCans(){
        magnet.Discharge();
    }
}
