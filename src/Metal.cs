using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Metal object the player's magnet can attract, shake, stick to the player or drag; it also
/// controls its own glow, sounds and collision damage.
/// </summary>
public class Metal : MonoBehaviour {
	public InterpretedMass requiredMass = InterpretedMass.impossiblyHeavy;
	public InterpretedMass requiredMassTouchPull = InterpretedMass.heavy;

	public bool isDetached = true; // Bool for if the physics object is attached to something.
	public bool isShaking; // Bool for if the physics object is shaking. Stand-in for laying down to be picked up.

	public float radius = 1f; // Currently, the attractor is 1 unit behind the actual object. So a value of 1 puts it at the center. This means the problem has been solved for this object and a new solution must be found for the new prefab that will more correctly find the center of the object.
	public int damage; // How much damage we take when it gets attached to the player. This could arguably be moved into the self-damaging script.

	// Danger
	public int damageDog = 5; // How much damage it deals to enemies.
	public int damageBrakableObjects = 1; //When you attract a metal and it hits a breakable object (glass = 1 )

	// Controls
	private bool dragging; // Bool for if the player is holding it with both hands.
	public float mass = 1f; // This is a multiplier on both this script's and the attractor's forces (meaning the masses affect eachother asymptotically.) Unimplemented.
	private Quaternion fromTo; // Rotational vector.
	public float trailTime = 0.2f; // Time magic will leave behind if an object collides with the Metal's attractor left.

	// Attract
	public Transform attractor; // Current object attracting us.
	
	// Stick
	private Transform stickToObject; // What we're currently sticking to.
	private Health4Player playerHealth; // Player's health script.

	// Drag
	Magnet playerMagnet;
	Transform oldParent;
	public Transform glow;
	private Vector3 draggingOffset = Vector3.zero;
	private Vector3 stickOffset = Vector3.zero; // Values from player stick.
	private Transform player;
	bool glowOn = true;
	public float glowAlpha = 0.3f;
	public float glowAlphaFadeSpeed = 1f;
	private float shakeX = 0.05f;
	private float shakeY = 0.01f;
	private float shakeZ = 0.05f;
	private float shakeTime = 100000000000f; // Yes, that's a lot of zeroes.
	private bool attracting;
	private float activationDistance = 50f; // Max distance before the metal turns off completely. This saves performance.
	private Quaternion baseRotation;

	void Start()
	{
		playerHealth = GameObject.FindGameObjectWithTag("Player").GetComponent<Health4Player>();
		playerMagnet = GameObject.FindGameObjectWithTag("Player").GetComponentInChildren<Magnet>();
		player = GameObject.FindGameObjectWithTag("Player").transform;
		oldParent = transform.parent;
	}


	void Update () {
		// Beyond activationDistance the whole per-frame update is skipped, so glow and sounds
		// freeze in their current state.
		if((transform.position - player.position).magnitude < activationDistance)
		{
			if(glow != null && glow.renderer != null)
			{
				// The glow is on when the charged magnet is heavy enough, or for touch-pull-only
				// objects (impossiblyHeavy) when the magnet mass reaches requiredMassTouchPull.
				bool on = playerMagnet.InitiallyCharged && playerMagnet.IsCharged && playerMagnet.charMass >= requiredMass
					|| requiredMass == InterpretedMass.impossiblyHeavy && playerMagnet.charMass >= requiredMassTouchPull;
				if (glowOn && !on)
				glowOn = false;
				else if (!glowOn && on)
				glowOn = true;

				if (glowOn)
				{
					// The alpha moves by glowAlphaFadeSpeed per second, clamped between 0 and
					// glowAlpha.
					if (glow.renderer.material.color.a < glowAlpha)
					{
						if (glow.renderer.material.color.a + glowAlphaFadeSpeed * Time.deltaTime < glowAlpha)
						glow.renderer.material.color = new Color(glow.renderer.material.color.r, glow.renderer.material.color.g, glow.renderer.material.color.b, glow.renderer.material.color.a + glowAlphaFadeSpeed * Time.deltaTime); //fade glow in
						else
						glow.renderer.material.color = new Color(glow.renderer.material.color.r, glow.renderer.material.color.g, glow.renderer.material.color.b, glowAlpha); //do not exceed the alpha
					}//fade glow in
				}
				if (!glowOn)
				{
					if (glow.renderer.material.color.a > 0)
					{
						if (glow.renderer.material.color.a - glowAlphaFadeSpeed * Time.deltaTime > 0f)
						glow.renderer.material.color = new Color(glow.renderer.material.color.r, glow.renderer.material.color.g, glow.renderer.material.color.b, glow.renderer.material.color.a - glowAlphaFadeSpeed * Time.deltaTime); //fade glow out
						else
						glow.renderer.material.color = new Color(glow.renderer.material.color.r, glow.renderer.material.color.g, glow.renderer.material.color.b, 0f); //do not go under invisible
					}
				}//fade the glow out
			}

			SoundRandomScript soundScript = this.GetComponent<SoundRandomScript>();
			
			if(soundScript != null)
			{
				// With SoundRandomScript on this object, component 0 holds attract sounds and
				// component 1 holds shake sounds.
				if(attractor && !isShaking) //attracts and is not shaking
				{
					SoundRandomScript[] ss = this.GetComponents<SoundRandomScript>();
					
					if(ss[0] != null)
						ss[0].enabled = true; //play attract sounds
				}
				else if(!attractor)//not attracting
				{
					SoundRandomScript[] ss = this.GetComponents<SoundRandomScript>();
					if(ss[0] != null)
						ss[0].enabled = false; //stop attract sounds
				}
				else if(isShaking)
				{
					SoundRandomScript[] ss = this.GetComponents<SoundRandomScript>();
					if(ss.Length > 1 && ss[1] != null) //is shaking
					{
						ss[1].enabled = true; //play shake sounds
					}
				}//if shaking play shake sounds
				if(!isShaking)
				{
					SoundRandomScript[] ss = this.GetComponents<SoundRandomScript>();
					if(ss.Length > 1 && ss[1] != null)
						ss[1].enabled = false; //stop shake sounds
				}
			}
			else
			{
				// Otherwise, sounds come from children in the same order; a running iTween means
				// shaking.
				SoundRandomScript[] sounds = this.GetComponentsInChildren<SoundRandomScript>();
				
				if(sounds.Length >0)
				{
					iTween tw = this.GetComponent<iTween>();
					if(tw != null)
					{
						sounds[0].enabled = false; //stop attract sounds
						if(sounds.Length > 1)
							sounds[1].enabled = true; // play shake sounds
					}
					else if(sounds.Length < 2)
					{
						Debug.LogWarning("maybe missing soundPrefabControl: " +this.gameObject.name);
					}
					else
					{
						sounds[1].enabled = false;
					}
					
					if(!isShaking && attractor && attracting)
					{
						
						sounds[0].enabled = true;
						if(sounds.Length > 1)
							sounds[1].enabled = false;
					}
					if (!isShaking && !attractor)
					{
						if(sounds.Length > 1)
							sounds[1].enabled = false;
						sounds[0].enabled = false;
						attracting = false;
					}//stop all sounds
					
				}//if you dont use prefabs set up
			}
		}
	}

	public void turnOnDrag() //drag sounds
	{
		SoundRandomScript[] ss = this.GetComponentsInChildren<SoundRandomScript>();
		ss[0].enabled = true;
	}
	public void turnOffDrag() //stop drag sounds
	{
		SoundRandomScript[] ss = this.GetComponentsInChildren<SoundRandomScript>();
		ss[0].enabled = false;
	}

	void LateUpdate ()
	{
		if(stickToObject != null)
		{
			//This problem occurred when stop shake was called. It reacted now as things do and thus dragging functions were setting position and rotation to stickToObject as well.
			if(!dragging)
			{
				transform.rotation = stickToObject.rotation;
				// The stored offset is in the parent's local space, so the object follows the
				// parent as it rotates.
				transform.position = stickToObject.position + stickToObject.rotation * stickOffset;
			}
			else
			{
				Vector3 position = stickToObject.position + draggingOffset;
				// While dragging, only x and z follow the parent and the rigidbody keeps its own
				// height.
				transform.rigidbody.position = new Vector3(position.x, transform.rigidbody.position.y, position.z);
			}
		}
	}
	

	void FixedUpdate () {
		
	}
	
	void OnTriggerEnter(Collider otherCollisionInfo)
	{
		#region MetalDamageDog
		Health4Dog h = otherCollisionInfo.gameObject.GetComponent<Health4Dog>();
		if(h)
		{
			if(otherCollisionInfo != null)
			{
				// Dogs take damage only from metal in flight (AlmostMetal layer) or during a
				// tornado.
				if( (gameObject.layer == LayerMask.NameToLayer("AlmostMetal")) || playerMagnet.isTornado)
				{
					print("damageDog is called.");
					h.Interact(-damageDog, gameObject, CauseOfDeath.Metal);
				}
			}
		}
		#endregion
		#region MetalDamageObjects
		Health4Objects wo = otherCollisionInfo.gameObject.GetComponentInChildren<Health4Objects>();
		if(wo)
		{
			wo.Interact(-damageBrakableObjects, CauseOfDeath.Metal);
		}
		#endregion
		#region MetalDamageWitch
		if(otherCollisionInfo.gameObject.tag == "Witch" && gameObject.layer == LayerMask.NameToLayer("AlmostMetal"))
		{
			GameObject.Find("WitchEndScene").GetComponent<WitchEndScene>().Kill();
		}
		#endregion
	}
	
	public void attract(Vector3 force, float maxVelocity, InterpretedMass weight)
	{
		// Attraction only works when the magnet weight is at least requiredMass.
		if(weight >= requiredMass)
		{
			attracting = true; //laser/fan is attracting this object
			
			if (GetComponent<TrailRenderer>() != null)
			{
				GetComponent<TrailRenderer>().time = trailTime; //Make it render some trail.
			}
			
			rigidbody.AddForce(force, ForceMode.Force);
			// The speed is capped at maxVelocity after the force is applied.
			if(rigidbody.velocity.magnitude >= maxVelocity && !rigidbody.isKinematic)
			{
				rigidbody.velocity = rigidbody.velocity.normalized * maxVelocity;
			}
		}
	}
	public void Attach(Vector3 pos, Vector3 dir, Transform parent, bool tornado) //magnet will attach metal to mage
	{
		if (GetComponent<TrailRenderer>() != null)
		{
			GetComponent<TrailRenderer>().time = 0;
		}
		gameObject.layer = LayerMask.NameToLayer("StickingMetal");
		// Places the object radius units back from the contact point along dir.
		transform.position = pos - dir * radius;
		stickOffset = transform.position - parent.position;
		rigidbody.isKinematic = true;
		stickToObject = parent;
		// The offset is converted to the parent's local space so LateUpdate can rotate it back
		// out.
		baseRotation = Quaternion.Inverse(stickToObject.rotation);
		stickOffset = baseRotation * stickOffset;
		isDetached = false;
		if(!tornado)
		{
			// Attaching to the player hurts them unless it happens in a tornado.
			playerHealth.Interact(-damage, gameObject, CauseOfDeath.Metal);
		}
	}
	public void AttachDrag(Transform parent, bool tornado) 
	{
		gameObject.layer = LayerMask.NameToLayer("AlmostMetal");
		dragging = true;
		rigidbody.freezeRotation = true;
		stickToObject = parent;
		draggingOffset = transform.position - stickToObject.position;
		isDetached = false;
		if(!tornado)
		{
			playerHealth.Interact(-damage, gameObject, CauseOfDeath.Metal);
		}

		if(requiredMass == InterpretedMass.impossiblyHeavy)
		{
			SoundRandomScript[] ss = this.GetComponentsInChildren<SoundRandomScript>();
			ss[0].enabled = false;
		}
	}

	public void Detach()
	{
		Detach(0);
	}

	/// <summary>
	/// With a delay the object stays on AlmostMetal, so it can still damage things, for delay
	/// seconds before returning to Metal.
	/// </summary>
	public void Detach(float delay)
	{
		rigidbody.freezeRotation = false;
		rigidbody.isKinematic = false;
		dragging = false;
		stickToObject = null;
		attractor = null;
		transform.parent = oldParent;
		if(delay > 0)
		{
			StartCoroutine("DelayedDetach", delay);
		}
		else
		{
			gameObject.layer = LayerMask.NameToLayer("Metal");
		}
		isDetached = true;
	}
	IEnumerator DelayedDetach(float waitTime)
	{
		gameObject.layer = LayerMask.NameToLayer("AlmostMetal");
		yield return new WaitForSeconds(waitTime);
		gameObject.layer = LayerMask.NameToLayer("Metal");
	}
	public void Shake(InterpretedMass weight)
	{
		if(!isShaking && weight >= requiredMass)
		{
			iTween.ShakePosition(gameObject, iTween.Hash("x", shakeX, "y", shakeY, "z", shakeZ,
			                                             "time", shakeTime, "delay", 0.0f, "looptype", "loop"));
			isShaking = true;
		}
	}

	public void StopShake() //physics objects stop shaking
	{
		if(isShaking)
		{
			iTween.Stop(gameObject);
			isShaking = false;
			// Clears leftover motion from the shake once the object is physical again.
			if(!rigidbody.isKinematic)
				rigidbody.velocity = Vector3.zero;
		}
	}
}
