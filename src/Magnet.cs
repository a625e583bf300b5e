/*
 * Gives the player a magnetic charge that pulls, sticks or drags nearby metal, releases it in a
 * delayed blast, and, for a timed period, spins stuck metal around the player and throws it toward
 * the mouse cursor. OnTriggerStay fills metalsInRange while charged. Each FixedUpdate then runs
 * MagnetSuck on that list, then MagnetTornado, then UpdateMetalsInRange, which empties the list
 * for the next physics step. Update reads the Explode input, turns the summed mass of held metal
 * into the charMass tier, and drains or refills currentDischargePower. The mass of every metal
 * added to stickingMetals or draggingMetals is added to mass, and it is subtracted when that metal
 * is released.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Magnet : MonoBehaviour {
	
	public Material normalEyes;
	
	public Material magEyes;
	
	//current charge of magnet 
	public bool InitiallyChargedPrevState;
	/// <summary>
	/// When false, the magnet power is off: Explode starts a pickup instead, Charge and DisCharge
	/// do nothing, and Disable clears it.
	/// </summary>
	private bool initiallyCharged;
	public bool InitiallyCharged {
		get { return initiallyCharged; }
		set { initiallyCharged = value;}
	}
	
	//if magnet is magnetized
	private bool isCharged;
	public bool IsCharged {
		get { return isCharged; }
	}
	
	//spark gameobject
	public Transform sparks;
	
	//attract, drag, explosion
	public float radius = 20.0f;	
	public float borderRadius = 2.0f;
	public float strength = 200.0f;
	public float maxMagnetSuckVelocity = 10.0f;
	private float maxMagnetDragVelocity = 0.000001f;
	public float disChargeStrength = 1000.0f;
	public float dischargeRadius = 50.0f;
	public float stickingRadius = 1f;
	public float dragRadius = 1.0f;
	public float dragSpeed = 1.0f;
	public float rechargeTime = 5f;
	public float pickupRadius = 3f;
	public float explodeDelay = 0.5f;
	
	/// <summary>
	/// Sum of the masses of the stuck and dragged metals. Update compares it with the thresholds:
	/// with mediumThreshold 2 and heavyThreshold 4, a mass of 3 gives medium.
	/// </summary>
	private float mass;
	public float Mass{
		get { return mass; }
	}
	public List<Renderer> eyeRenderers = new List<Renderer>();
	
	public float currentDischargePower; //value the magnet starts with
	public float mediumThreshold = 2f;
	public float heavyThreshold = 4f; 
	public InterpretedMass charMass;
	
	/// <summary>
	/// Passed to Metal.Detach whenever a blast or Disable releases metals.
	/// </summary>
	private float magnetDetachDelay = 1f;		//time the player has to detach from a magnet (so we can get the charge back)
	/// <summary>
	/// Holds the previous step's metalsInRange, so UpdateMetalsInRange can tell which metals have
	/// left the trigger.
	/// </summary>
	private List<Transform> oldMetalsInRange = new List<Transform>();
	private List<Transform> metalsInRange = new List<Transform>();
	private List<Transform> stickingMetals = new List<Transform>();
	private List<Transform> draggingMetals = new List<Transform>();
	public List<Transform> attractors = new List<Transform>();
	/// <summary>
	/// Start adds one zero per attractor, so index i here matches attractors[i].
	/// </summary>
	public List<int> metalsOnAttractors = new List<int>();
	public List<int> viableAttractorIndexes = new List<int>();	//when dragging, indexes stored, when suck/drag, try to use one of them randomly
	
	public float dischargePower = 100f;		//how much power the player has
	public float dischargeDrain = 2f;		//(float) how much is drained from above for full suck/drag
	public float chargeEmpower = 2f;
	public float lightDischargeDrain = 10f;	//(int) cost of discharge for light metal
	public float mediumDischargeDrain = 25f;//(int) cost of discharge for med metal
	public float heavyDischargeDrain = 50f;	//(int) cost of discharge for heavy metal
	
	//player info and control
	private GameObject player;
	private CameraOrientedCharacterController myCharacterController;
	private CharacterController characterController;
	
	//magnet tornado vars
	public Texture crosshair1;
	public Texture crosshair2;
	public Texture crosshair3;
	public Texture crosshair4;
	public Texture crosshair5;
	public Texture crosshair6;
	public Texture crosshair7;
	public Texture crosshair8;
	public Texture crosshair9;
	public bool haveTornadoPotion=false;
	public bool isTornado=false;
	private bool chargedState;
	private float rotationAngleAdd=0;
	private float rotationRadiusAdd=0;
	private float rotationHeightAdd=0;  //uniform variables
	private Ray tornadoChuckRay;
	public float maxTornadoChuckSpeed=1000;
	/// <summary>
	/// Holds rechargeTime while tornadoChuck briefly sets it to 1.
	/// </summary>
	private float rechargeTemp;				//temporary to hold recharge time
	public float tornadoChuckSpeedIncrement = 1;
	/// <summary>
	/// Force of the tornado throw. It grows while the tornado runs and is reset to 0 after each
	/// throw.
	/// </summary>
	private float pulseMagnitude=300;
	/// <summary>
	/// tornadoMode sets this and tornadoTimeOut. MagnetTornado ends the potion once Time.time is
	/// past their sum.
	/// </summary>
	private float tornadoTime;				//Time started
	private float tornadoTimeOut;			//Time elapsed
	/// <summary>
	/// True from MagnetExplode until the delayed blast runs. While it is set, power doesn't drain
	/// and Charge skips the sparks and the broadcast.
	/// </summary>
	private bool deCharging=false;
	private Rect crosshairRect;
	private GameObject soundPlayOneShot;
	private AudioSource audios;
	public AudioClip tornadoLoopSound;
	
	
	public bool GetDeCharging(){
		return deCharging;
	}
	
	/// <summary>
	/// The crosshair shows tornado progress in eighths. With a 10 s timeout and 6 s elapsed, the
	/// percent is 0.6, which picks crosshair5.
	/// </summary>
	void OnGUI(){
		soundPlayOneShot = GameObject.Find ("/PlayerCharacter/SoundPlayOneShot");
		
		if (haveTornadoPotion){
			float tornadoPercent = (Time.time - tornadoTime)/tornadoTimeOut;
			
			if (tornadoPercent >= 1)
				GUI.DrawTexture(crosshairRect, crosshair1);
			else if(tornadoPercent >= (7.0f/8.0f))
				GUI.DrawTexture(crosshairRect, crosshair2);
			else if(tornadoPercent >= (3.0f/4.0f))
				GUI.DrawTexture(crosshairRect, crosshair3);
			else if(tornadoPercent >= (5.0f/8.0f))
				GUI.DrawTexture(crosshairRect, crosshair4);
			else if(tornadoPercent >= (1.0f/2.0f))
				GUI.DrawTexture(crosshairRect, crosshair5);
			else if(tornadoPercent >= (3.0f/8.0f))
				GUI.DrawTexture(crosshairRect, crosshair6);
			else if(tornadoPercent >= (1.0f/4.0f))
				GUI.DrawTexture(crosshairRect, crosshair7);
			else if(tornadoPercent >= (1.0f/8.0f))
				GUI.DrawTexture(crosshairRect, crosshair8);
			else
				GUI.DrawTexture(crosshairRect, crosshair9);
		}
		
		// The loop sound plays only while the tornado holds metal.
		if (isTornado && (stickingMetals.Count > 0 || draggingMetals.Count > 0)){
			audios = soundPlayOneShot.audio;
			audios.enabled = true;
			if(!audios.isPlaying){
				audios.clip = tornadoLoopSound;
				audios.Play();
				
			}
		}
		
		else{
			// The source is disabled only if it holds the tornado clip, so any other clip on it is
			// left alone.
			audios = soundPlayOneShot.audio;
			if(audios.clip == tornadoLoopSound){
				audios.enabled = false;
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		for(int i=0; i < attractors.Count; i++){
			metalsOnAttractors.Add(0);
		}
		
		sparks.gameObject.SetActiveRecursively(false);
		currentDischargePower = dischargePower;
		// Sets the trigger sphere to the suck radius, so OnTriggerStay reports exactly the metals
		// MagnetSuck may act on.
		GetComponent<SphereCollider>().radius = radius;
		player = GameObject.FindGameObjectWithTag("Player");
		myCharacterController = player.GetComponent<CameraOrientedCharacterController>();
		characterController = player.GetComponent<CharacterController>();
		
		isCharged = initiallyCharged;
		
		// Puts the crosshair in the top-right corner with a 20 px margin, sized from crosshair9.
		crosshairRect = new Rect(Screen.width - crosshair9.width - 20.0f, 20.0f, crosshair9.width, crosshair9.height);
	}
	
	/// <summary>
	/// Unity runs trigger callbacks after FixedUpdate, so MagnetSuck works on the list that the
	/// previous step's OnTriggerStay filled. UpdateMetalsInRange must run last because it clears
	/// that list.
	/// </summary>
	void FixedUpdate () {
		MagnetSuck();
		MagnetTornado();
		UpdateMetalsInRange();
	}
	
	
	/// <summary>
	/// Tornado mode always counts as light, whatever mass is held.
	/// </summary>
	void Update() {
		//update magnetic mass getter
			if(mass < mediumThreshold || isTornado)
				charMass = InterpretedMass.light;
			else {
				if(mass < heavyThreshold)
					charMass = InterpretedMass.medium;
				else 
					charMass = InterpretedMass.heavy;
			}
		
		//are we controlling the character
		if (myCharacterController.isControllable) {
		    // The GetAxis checks accept an analog trigger, where -1 means pressed and 0 means
		    // released.
		    if (initiallyCharged) {
				if ((!haveTornadoPotion) && (!isTornado) && isCharged
					&& (Input.GetButtonDown("Explode") || Input.GetAxis("Explode") == -1)) {
					// MagnetExplode clears isCharged at once. If Explode is released before
					// explodeDelay, the next branch stops the pending blast and recharges. With a
					// delay of 0.5, releasing after 0.3 s cancels it.
					MagnetExplode();
				}
				
				else if ((!haveTornadoPotion) && (!isTornado) && (!isCharged)
					&& (Input.GetButtonUp("Explode") || Input.GetAxis("Explode") == 0)) {
					// The axis reads 0 whenever Explode isn't held, so this branch recharges on
					// the first idle frame after a finished blast.
					StopCoroutine("DelayedMagnetExplode");
					Charge();
					deCharging=false;
				}
				
				else if ((haveTornadoPotion) && (!isTornado)
					&& (Input.GetButtonDown("Explode") || Input.GetAxis("Explode") == -1)) {
					tornadoModeOn();
				}
				
				else if ((haveTornadoPotion) && (isTornado)
					&& (Input.GetButtonUp("Explode") || Input.GetAxis("Explode") == 0)) {
					// Releasing Explode ends the tornado and throws the metal, if canDischarge
					// allows it.
					tornadoModeOff();
				}
			}
	
			else {
				if (Input.GetButtonDown("Explode")) {
					// With the magnet off, Explode plays the pickup state and removes nearby cans
					// shortly after.
					myCharacterController._state.SetState(CharacterState.PickUp, 1f, true);
					StartCoroutine("DelayedPickUp");
				}
				
			}
		}
		
		myCharacterController.IsDemag = !isCharged || !initiallyCharged;
		
		// While discharged, power drains at dischargeDrain per second, and reaching 0 forces a
		// recharge. At 100 and 2 per second, that takes 50 s. Otherwise it refills at
		// chargeEmpower per second, up to dischargePower.
		if(!isCharged && !deCharging){
			currentDischargePower -= dischargeDrain * Time.deltaTime;
			if (currentDischargePower <= 0) {
				currentDischargePower = 0;
				Charge();
			}
			
			// Shows the demagnetized hair mesh and hides the magnetized one. The else branch does
			// the reverse. This runs every frame.
			MeshRenderer[] hair = player.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer hairPiece in hair){
				if(hairPiece.gameObject.name.Equals("Player_Character_Male:Hair_Demagnetized")){
					hairPiece.enabled = true;
					continue;
				}
					
				else if(hairPiece.gameObject.name.Equals("Player_Character_Male:Hair_Magnetized")){
					hairPiece.enabled = false;
				}
			}
		} else{
			currentDischargePower += chargeEmpower * Time.deltaTime;
			if(currentDischargePower >= dischargePower){
				currentDischargePower = dischargePower;
			}
			
			MeshRenderer[] hair = player.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer hairPiece in hair){
				if(hairPiece.gameObject.name.Equals("Player_Character_Male:Hair_Demagnetized")){
					hairPiece.enabled = false;
					continue;
				}
					
				else if(hairPiece.gameObject.name.Equals("Player_Character_Male:Hair_Magnetized")){
					hairPiece.enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// After 0.3 s, deactivates every collider within pickupRadius whose name is exactly
	/// "Soda_Can".
	/// </summary>
	IEnumerator DelayedPickUp () {
		yield return new WaitForSeconds (0.3f);
		
		Collider[] colliders = Physics.OverlapSphere(transform.position, pickupRadius);
		if (colliders.Length > 0){ 
			for (int i = 0; i < colliders.Length; i++) { 
				if (colliders[i].name == "Soda_Can") {
					colliders[i].gameObject.SetActiveRecursively(false);
				}
			}
		}
	}
	
	public void SetMaxPower(){
		this.currentDischargePower = this.dischargePower;
	}
		
	void tornadoModeOn(){
		chargedState=isCharged;
		isTornado = true;
		rotationAngleAdd=0;
	}
	
	void tornadoModeOff(){
		isTornado = false;
		// If the charge check fails, the metal stays in the lists and remains held.
		if(canDischarge()){
			tornadoChuck();
		}
	}
	
	/// <summary>
	/// Starts the potion timer and enables the tornado controls. The tornado itself begins only on
	/// an Explode press.
	/// </summary>
	public void tornadoMode(float timeOut){
		this.haveTornadoPotion=true;
		this.tornadoTime=Time.time;
		this.tornadoTimeOut=timeOut;
	
	}
	
	
	/// <summary>
	/// Places element i at angle PI/count*i minus the running rotation, on a circle of radius 2
	/// plus the extra radius, raised by the extra height. quart turns the point by 0, 90, 180 or
	/// 270 degrees about the vertical axis. For example, quart 1 maps (x, z) to (-z, x).
	/// </summary>
	private Vector3 getElementPos(int i, int count, int quart) {
		float circleRadius = 2.0f+rotationRadiusAdd;
		float circleXPos = transform.position.x;
		float circleYPos = transform.position.y + rotationHeightAdd;
		float circleZPos = transform.position.z;
		float angle = Mathf.PI/ count * i - rotationAngleAdd;
		float tempX = circleRadius * Mathf.Cos(angle);
		float tempZ = circleRadius * Mathf.Sin(angle);
		
		if(quart == 0){
			return new Vector3(circleXPos + tempX, circleYPos, circleZPos + tempZ);
		} else if (quart == 1) {
			return new Vector3(circleXPos - tempZ, circleYPos, circleZPos + tempX);
		} else if (quart == 2) {
			return new Vector3(circleXPos - tempX, circleYPos, circleZPos - tempZ);
		} else {
			return new Vector3(circleXPos + tempZ, circleYPos, circleZPos - tempX);
		}
	}
	
	public void MagnetTornado(){
	
		// This expiry check runs every step, even when the tornado isn't active.
		if (Time.time > (this.tornadoTime+this.tornadoTimeOut)){
			this.haveTornadoPotion=false;
			this.isTornado=false;
		}
		
		if(isTornado == true){
			chargeTornado();
			// Radius and height restart at zero each step, but rotationAngleAdd carries over, so
			// the ring keeps turning.
			rotationRadiusAdd = 0f;
			rotationHeightAdd = 0f;
		
			int count = stickingMetals.Count;
			int quart = 0;			
			for(int i=0; i < count; i++){
				if (stickingMetals[i].GetComponent<Metal>().isDetached == false) {
					stickingMetals[i].GetComponent<Metal>().Detach();
				}

				// Unity clamps the Lerp factor 1.5 to 1, so each metal jumps straight to its slot.
				stickingMetals[i].GetComponent<Metal>().transform.position = 
				Vector3.Lerp(stickingMetals[i].GetComponent<Metal>().transform.position, getElementPos(i, count, quart), 1.5f);
				quart++;
				// Every fourth metal starts a new ring 0.3 higher, slightly wider and rotated by
				// 0.5/count. With 6 metals, metals 0 to 3 sit at height 0 and metals 4 and 5 at
				// height 0.3.
				if (quart > 3) {
					quart = 0;
					rotationHeightAdd+=0.3f;
					rotationRadiusAdd+=0.004f;
					rotationAngleAdd+=(0.5f/count);
				} else if (count < 4){
					rotationAngleAdd+=(0.1f/count);
				}
			}
		}
	}
	
	public void chargeTornado() {
		// Grows by tornadoChuckSpeedIncrement per second until it reaches the maximum. The last
		// step may go past it by one increment.
		if (pulseMagnitude < maxTornadoChuckSpeed) {
			pulseMagnitude += (tornadoChuckSpeedIncrement * Time.deltaTime);
		}
		
		// The ray is re-aimed through the cursor every step, so the throw uses the latest aim.
		tornadoChuckRay = Camera.main.ScreenPointToRay(Input.mousePosition);
	}
	
	public void tornadoChuck(){
		DisCharge();
		for(int i=0; i < stickingMetals.Count; i++){
			// Each held metal is released, its mass is subtracted, and it is pushed once along the
			// aim ray with the built-up force.
			mass -= stickingMetals[i].GetComponent<Metal>().mass;
			stickingMetals[i].GetComponent<Metal>().Detach();
			stickingMetals[i].rigidbody.freezeRotation = true;
			stickingMetals[i].rigidbody.AddForce(tornadoChuckRay.direction*pulseMagnitude, ForceMode.Force);
		}
		for(int i=0; i < draggingMetals.Count; i++){
			mass -= draggingMetals[i].GetComponent<Metal>().mass;
			draggingMetals[i].GetComponent<Metal>().Detach();
			draggingMetals[i].rigidbody.freezeRotation = true;
			draggingMetals[i].rigidbody.AddForce(tornadoChuckRay.direction*pulseMagnitude, ForceMode.Force);
		}
		
		stickingMetals.Clear();
		draggingMetals.Clear();
		metalsInRange.Clear();
		pulseMagnitude = 0;
		
		// StartCoroutine runs Recharge up to its first yield right away, so the wait is created
		// with 1 s before the original value is restored.
		rechargeTemp = rechargeTime;				//Store User input recharge time
		rechargeTime = 1;							//Temporary set to 1 sec.
		StartCoroutine("Recharge");
		rechargeTime = rechargeTemp; 				//Put original value back.
	}
	
	/// <summary>
	/// Returns the same value as Mass.
	/// </summary>
	public float getMass(){		//The Magnet keeps a separate count of the magnetic attraction that the Magnet has. -REDUNANT
		return this.mass;	
	}
	
	public void EyesOff(){
		for(int i = 0; i < eyeRenderers.Count; i++){
			eyeRenderers[i].material = magEyes;
		}
	}
	
	public void EyesOn(){
		for(int i = 0; i < eyeRenderers.Count; i++){
			eyeRenderers[i].material = normalEyes;
		}
	}
	
	////gets its charge again
	private void Charge() {
		if (initiallyCharged && myCharacterController.IsAlive) {
			EyesOff();
			if (!deCharging) {
				StartCoroutine ("activateSparks", 0.5f);
				this.gameObject.BroadcastMessage ("Demagnitize", SendMessageOptions.DontRequireReceiver);			
			}
			isCharged = true;
		}
	}
	
	public void DisCharge() {
		if (initiallyCharged) {
			EyesOn();
			isCharged = false;
		}
	}
	
	/// <summary>
	/// Metals that were in range last step but were not reported this step stop shaking and lose
	/// their attractor, so they pick a new one when they come back. This includes metals that
	/// MagnetSuck just removed after attaching them.
	/// </summary>
	private void UpdateMetalsInRange(){
		for(int i=0; i < oldMetalsInRange.Count; i++){
			if(!(metalsInRange.Contains(oldMetalsInRange[i])) && oldMetalsInRange[i].GetComponent<Metal>() != null){
					oldMetalsInRange[i].GetComponent<Metal>().StopShake();
					oldMetalsInRange[i].GetComponent<Metal>().attractor = null;
			}
		}
		oldMetalsInRange.Clear();
		oldMetalsInRange.AddRange(metalsInRange);
		metalsInRange.Clear();
	}
	
	//find out if metal is in the range
	private void OnTriggerStay(Collider other) {
		// Each Metal-layer collider is added at most once per step, and only while charged.
		if( (other.gameObject.layer == LayerMask.NameToLayer("Metal")) && !metalsInRange.Contains(other.transform) && isCharged){
			//if magnetic
			if(other.GetComponent<Metal>() != null){
				if(other.GetComponent<Metal>().attractor == null){
					if(attractors.Count > 0){
					// A metal without an attractor gets a random entry of attractors, or the
					// magnet itself when that list is empty. The choice is kept until
					// UpdateMetalsInRange clears it.
					int randAttractor = Random.Range(0, attractors.Count);
					other.GetComponent<Metal>().attractor = attractors[randAttractor];
					} else {
						other.GetComponent<Metal>().attractor = this.transform;
					}
				}
			}
			
			metalsInRange.Add(other.transform);
		}
	}
	
	/// <summary>
	/// Sorts each metal in range by its distance to its attractor. With radius 20 and borderRadius
	/// 2, a metal between 18 and 20 only shakes. Nearer ones are dragged if they need
	/// impossiblyHeavy and charMass reaches requiredMassTouchPull. Everything else is tested for
	/// sticking, or pulled.
	/// </summary>
	private void MagnetSuck() {
		if(metalsInRange.Count > 0) {
			for(int i=0; i < metalsInRange.Count; i++) {
				Metal metalInRange = metalsInRange[i].GetComponent<Metal>();
				if(metalInRange != null){
				Vector3 metalToAttractor = metalInRange.attractor.position-metalsInRange[i].position;
				
				//determine if the metal is within the magnet's border distance
				//if it is, we can deal with it, if not, we should be shaking before anything happens
				if((metalToAttractor.magnitude >= (radius-borderRadius)) && (metalToAttractor.magnitude <= radius)){
					metalInRange.Shake(charMass); 
					continue;
				} else {
					metalInRange.StopShake();
				}
				
				//don't want it blowing up in my face
				if(metalToAttractor.magnitude < (radius - borderRadius)){
				
					//is the metal too heavy for us to drag along the ground
					if(((int)charMass >= (int)metalInRange.requiredMassTouchPull) && metalInRange.requiredMass == InterpretedMass.impossiblyHeavy){
						metalInRange.turnOnDrag();
						
						// The gap is the distance minus the metal's own radius. Within dragRadius
						// the metal is registered and attached. Beyond it, the metal slides
						// horizontally at dragSpeed per second.
						if(metalToAttractor.magnitude-metalInRange.radius <= dragRadius){
							//if metal not in dragging metals add to draggingMetals
							if(!(draggingMetals.Contains(metalsInRange[i]))){
								mass += metalInRange.mass;
								draggingMetals.Add (metalsInRange[i]);
								if (isTornado) {
									// During a tornado, the lists are kept sorted by ascending
									// mass.
									draggingMetals = draggingMetals.OrderBy(m => m.GetComponent<Metal>().mass).ToList();
								}
							}
							// Decrementing i keeps the loop on the element that slid into this
							// index.
							metalsInRange.RemoveAt(i--);		//remove from current list so we don't drag it again
	
							metalInRange.AttachDrag(this.transform, isTornado);
						} else {
							//if magnet can move it along the ground
							Vector3 moveMetal = (metalToAttractor.normalized * dragSpeed * Time.fixedDeltaTime);
							metalsInRange[i].rigidbody.position += new Vector3(moveMetal.x,0,moveMetal.z);
						}
					} else {
						Ray attractorRay = new Ray(metalsInRange[i].transform.position, metalToAttractor.normalized);
						RaycastHit attractorRayHit = new RaycastHit();
						
						bool attached = false;
						
						// Casts up to 10 rays of length stickingRadius toward the attractor. Any
						// other hit moves the origin 0.01 past the hit point and tries again. A
						// miss ends the search.
						for (int magRayAttempts = 0; magRayAttempts < 10; magRayAttempts++) {
							if (Physics.Raycast (attractorRay, out attractorRayHit, stickingRadius)) {
								if ((attractorRayHit.collider.gameObject.layer == LayerMask.NameToLayer("Body"))
								|| (attractorRayHit.collider.gameObject.layer == LayerMask.NameToLayer("StickingMetal"))) {
									if ((int)charMass >= (int)metalInRange.requiredMass) {
										//if not already stuck to player, add to current metals attached, so we can release them all at once
										if(!(stickingMetals.Contains(metalsInRange[i]))){
											mass += metalInRange.mass;
											stickingMetals.Add(metalsInRange[i]);
											if (isTornado) {
												stickingMetals = stickingMetals.OrderBy(m => m.GetComponent<Metal>().mass).ToList();
											}
										}
										
										metalsInRange.RemoveAt(i--);
										
										attached = true;
										
										metalInRange.Attach (attractorRayHit.point, metalToAttractor.normalized, attractorRayHit.transform, isTornado);
										
										break; //got it to stick to the body, now break the ray loop
									} else {
										// The ray isn't advanced here, so the remaining attempts
										// hit the same collider, and the metal is then pulled.
										metalInRange.turnOffDrag();
									}		//otherwise this thing requires more than we can manage and should be dragged instead
								} else {
									attractorRay.origin = attractorRayHit.point + (attractorRay.direction.normalized * 0.01f);
								}
							} else {	
								break; //dont deal with it this cycle
							}
						}
						
						if (!attached) {	//the magnet should be attracting the metal since it doesn't stick to the player
							// Metal that didn't stick is pulled with strength times the offset,
							// limited to maxMagnetSuckVelocity.
							metalInRange.attract(metalToAttractor*strength, maxMagnetSuckVelocity, charMass);
						}
					}
				}
				}
			}
		}
	}
	
	/// <summary>
	/// Makes the metal a kinematic child on the StickingMetal layer. MagnetSuck lets other metals
	/// stick to that layer.
	/// </summary>
	private void Attach(Vector3 pos, Transform metalToAttach) 
	{
			//change Layer to metalStick which wont limit its potential and no issue with suck
			metalToAttach.gameObject.layer = LayerMask.NameToLayer("StickingMetal");
			metalToAttach.position = pos;
			metalToAttach.rigidbody.velocity = Vector3.zero;
			metalToAttach.rigidbody.isKinematic = true;
			metalToAttach.parent = transform;
	}
	
	private void Detach(Transform metalToDetach)
	{
		//must set parent to null to detch the right way
		metalToDetach.rigidbody.isKinematic = false;
		metalToDetach.parent = null;
		metalToDetach.gameObject.layer = LayerMask.NameToLayer("Metal");
		
	}
	
	/// <summary>
	/// Restores the charge after rechargeTime seconds.
	/// </summary>
	IEnumerator Recharge(){
		yield return new WaitForSeconds(rechargeTime);
		Charge();
	}
	
	/// <summary>
	/// After explodeDelay, takes the tier cost, plays the shockwave unless forced, and tells
	/// Dog-tagged objects which metals were stuck before releasing them. Stuck metal is knocked
	/// horizontally away with disChargeStrength, and dragged metal is just let go.
	/// </summary>
	IEnumerator DelayedMagnetExplode(bool force){
		
		yield return new WaitForSeconds(explodeDelay);
		
		drainInitialCharge();
		
		deCharging = false;
		
		if (!force) this.gameObject.BroadcastMessage("PlayShockWave", SendMessageOptions.DontRequireReceiver);
		
		DisCharge();
			GameObject[] dogs = GameObject.FindGameObjectsWithTag("Dog");
			for(int i=0;i<dogs.Length;i++){
				dogs[i].SendMessage("PlayerDischarging", stickingMetals.ToArray(),SendMessageOptions.DontRequireReceiver);
			}
			for(int i=0; i < draggingMetals.Count; i++){
				draggingMetals[i].GetComponent<Metal>().Detach(magnetDetachDelay);
				mass -= draggingMetals[i].GetComponent<Metal>().mass;
			}
			for(int i=0; i < stickingMetals.Count; i++){
				stickingMetals[i].GetComponent<Metal>().Detach(magnetDetachDelay);
				mass -= stickingMetals[i].GetComponent<Metal>().mass;
				Vector3 tempForceVec = (stickingMetals[i].position - transform.position).normalized;
				stickingMetals[i].rigidbody.AddForce(new Vector3(tempForceVec.x, 0, tempForceVec.z)*disChargeStrength, ForceMode.Impulse);
			}
			for(int i=0; i < metalsInRange.Count; i++){
				if(metalsInRange[i].GetComponent<TrailRenderer>() != null){
					// Zeroes the trails of metals in range.
					metalsInRange[i].GetComponent<TrailRenderer>().time = 0;
				}
			}
			stickingMetals.Clear();
			draggingMetals.Clear();
	}
	
	/// <summary>
	/// Turns the magnet off for good, until something sets InitiallyCharged again, and releases all
	/// held metal.
	/// </summary>
	public void Disable() {
		EyesOn();
		initiallyCharged = false;
		isCharged = false;
		this.gameObject.BroadcastMessage("StopShockWave", SendMessageOptions.DontRequireReceiver);
		
		//detatch all metals
		for(int i=0; i < draggingMetals.Count; i++){	
			draggingMetals[i].GetComponent<Metal>().Detach(magnetDetachDelay);
			mass -= draggingMetals[i].GetComponent<Metal>().mass;
		}
		for(int i=0; i < stickingMetals.Count; i++){
			stickingMetals[i].GetComponent<Metal>().Detach(magnetDetachDelay);
			mass -= stickingMetals[i].GetComponent<Metal>().mass;
		}
		stickingMetals.Clear();
		draggingMetals.Clear();
		metalsInRange.Clear();
	}
	
	public void MagnetExplode() {
		MagnetExplode(false);
	}
	
	/// <summary>
	/// force skips the power check and the shockwave.
	/// </summary>
	public void MagnetExplode (bool force) {
		if (force || canDischarge()) {
			deCharging = true;
			isCharged = false;
			StartCoroutine("DelayedMagnetExplode", force);
			
		}
	}
	
	/// <summary>
	/// Deducts the blast cost by tier, using the charMass enum's integer value. At most 0 costs
	/// lightDischargeDrain only while metal is held, 1 costs the medium amount, and 2 the heavy
	/// one; higher values fail. With 30 power and the heavy tier, it returns false and nothing is
	/// deducted.
	/// </summary>
	private bool drainInitialCharge() {
		if ((int)charMass <= 0) {							//should't get this far if it's 0
			if (stickingMetals.Count > 0 || draggingMetals.Count > 0) {
				if (currentDischargePower >= lightDischargeDrain) {
					currentDischargePower -= lightDischargeDrain;
				} else { 
					return false;
				}
			}
			return true;
		} else if ((int)charMass <= 1) {
			if (currentDischargePower >= mediumDischargeDrain) {
				currentDischargePower -= mediumDischargeDrain;
				return true;
			} else {
				return false;
			}
		} else if ((int)charMass <= 2) {
			if (currentDischargePower >= heavyDischargeDrain) {
				currentDischargePower -= heavyDischargeDrain;
				return true;
			} else {
				return false;
			}
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Same tier test as drainInitialCharge, but without deducting. The two must stay in step.
	/// </summary>
	public bool canDischarge() {
		if ((int)charMass <= 0) {							//should't get this far if it's 0
			if (stickingMetals.Count > 0 || draggingMetals.Count > 0) {
				if (currentDischargePower >= lightDischargeDrain) {
					return true;
				} else {
					return false;
				}
			}
			return true;
		} else if ((int)charMass <= 1) {
			if (currentDischargePower >= mediumDischargeDrain) {
				return true;
			} else {
				return false;
			}
		} else if ((int)charMass <= 2) {
			if (currentDischargePower >= heavyDischargeDrain) {
				return true;
			} else {
				return false;
			}
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Shows the sparks for the given number of seconds.
	/// </summary>
	private IEnumerator activateSparks(float time) {
		
		sparks.gameObject.SetActiveRecursively(true);
		yield return new WaitForSeconds(time);
		sparks.gameObject.SetActiveRecursively(false);
	}
	
	public bool GetIsCharged(){
		return this.isCharged;
	}

}
