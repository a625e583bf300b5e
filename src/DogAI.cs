/*
 * Drives a dog through idle, alert, chase, metal-chase, sniff, attack and eating states. Each
 * frame it first checks line of sight to the player, unless it is pursuing or first sniffing
 * metal. It then runs the current state's handler and crossfades that state's clip. Every
 * transition passes through OnStateChange, which runs the end action of the state left and the
 * start action of the state entered. It skips both when the move stays within the alert, sniff or
 * attack/eating group. An optional pole with chainLength keeps walk, chase and attack targets
 * inside a circle around the pole. PlayerDischarging supplies metalsToChase and either sends the
 * dog after the metal or raises a noise alert.
 */
using UnityEngine;

public class DogAI : MonoBehaviour
{
	public enum DogBehaviour
	{
		IdleStand,
		IdleWalk,
		IdleWalkImTired,
		Alert,
		AlertBarking,
		AlertGrowling,
		Chase,
		ChaseMetal,
		RealSniff,
		SniffMetal,
		Attack,
		RealEating,
		Eating,
		Died
	}

	/// <summary>
	/// Starts in Alert, but Start moves it to IdleStand or IdleWalk at once, after OnStateChange
	/// has been subscribed.
	/// </summary>
	private StateMachine<DogBehaviour> state = new StateMachine<DogBehaviour>(DogBehaviour.Alert);
	/// <summary>
	/// Full cone in degrees on the horizontal plane; TryToSpotPlayer tests against half of it, so
	/// 180 means up to 90 degrees either side of forward.
	/// </summary>
	public float veiwingAngle = 180;
	Vector3 lastSpotPos = Vector3.zero;
	/// <summary>
	/// Tether radius around pole. A negative value makes StartIdleWalk ignore the pole. IdleWalk
	/// and CanChase only apply the limit when it is above zero.
	/// </summary>
	public float chainLength = 10;
	private float agentTurnSpeed = 360;
	/// <summary>
	/// Passed as maxRadiansDelta to RotateTowards each frame without deltaTime, so turning is about
	/// 5.7 degrees per frame whatever the frame rate.
	/// </summary>
	private float maxTurnSpeed = 0.1f;
	private float maxAcceleration = 15;
	public float attackDistance = 2;
	public float attackRunSpeed = 10;
	/// <summary>
	/// Attack destination lies this far from the player, on the dog's side.
	/// </summary>
	private float preferedAttackDistance = 1;
	public int attackDamage = 1;
	public float chaseSpeed = 7;
	/// <summary>
	/// Overwritten from chaseMetalLength whenever ChaseMetal is entered, then counted down by
	/// ChaseMetal.
	/// </summary>
	public float chaseMetalTime = 2;
	public float chaseMetalLength = 2;
	public float sniffAnimationLength = 2;
	public float sniffDistance = 1;
	public float maxSpotDistance = 50;
	private float idleWalkChance = .5f;
	public float walkSpeed = 3.5f;
	private float minWalkDistance = 10;
	private float maxWalkDistance = 15;
	Vector3 walkDir = Vector3.zero;
	Vector3 walkDestination = Vector3.zero;
	public float alertWaitTime = 10;
	Vector3 noiseDirection = Vector3.zero;
	public float soundAlertRadius = 100;
	public AnimationClip idleAnimation;
	public AnimationClip runAnimation;
	public AnimationClip barkAnimation;
	public AnimationClip sniffAnimation;
	public AnimationClip alertTransitionAnimation;
	public AnimationClip attackAnimation;
	public AnimationClip deathAnimation;
	public AnimationClip transitionToEatAnimation;
	public AnimationClip transitionToSniffAnimation;
	public AnimationClip eatingAnimation;
	public AnimationClip growlingAnimation;
	public bool isStanding = false;
	Vector3 startDir;
	Vector3 startDestination;
	/// <summary>
	/// Only TryToSpotPlayer updates this, so it keeps its last value while the sight check is
	/// skipped.
	/// </summary>
	bool canSee;
	public Transform pole;
	Transform player;
	NavMeshAgent agent;
	public AudioClip attack;
	public AudioClip chaseBark;
	public Transform[] metalsToChase;
	public AudioClip sniff;
	private float sniffTime;
	private float walkTime;
	public AudioClip bark;
	float alertTime;
	/// <summary>
	/// True when the alert came from PlayerDischarging rather than from sight. Alert then turns
	/// toward noiseDirection instead of reacting to the player. Sight and EndAlert clear it.
	/// </summary>
	bool noiseAlert = false;
	
	public LayerMask playerLayerMask;
	// Use this for initialization
	void Start ()
	{
		// Needs an object tagged Player in the scene, otherwise reading transform throws.
		player = GameObject.FindGameObjectWithTag ("Player").transform;
		walkDir = transform.forward;
		startDir = transform.forward;
		startDestination = transform.position;
		agent = GetComponent<NavMeshAgent> ();
		state.OnStateChange += OnStateChange;
		if (isStanding)
		{
			state.SetState (DogBehaviour.IdleStand, 0f, true);
			agent.speed = 0;
		}
		else
		{
			state.SetState (DogBehaviour.IdleWalk, 0f, true);
			agent.speed = walkSpeed;
		}
		agent = GetComponent<NavMeshAgent> ();
		agent.angularSpeed = agentTurnSpeed;
		agent.acceleration = maxAcceleration;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// RealSniff is not excluded here, so the player can still be spotted during the main
		// sniff.
		if (state.GetState () != DogBehaviour.ChaseMetal && state.GetState () != DogBehaviour.SniffMetal)
		{
			TryToSpotPlayer ();
		}
		switch (state.GetState ())
		{
		case DogBehaviour.IdleStand:

			IdleStand ();
			break;
		case DogBehaviour.IdleWalk:

			IdleWalk ();
			animation.CrossFade (runAnimation.name);
			break;
		// Plays idle and requests IdleWalk every frame; entering IdleWalk runs StartIdleWalk,
		// which picks a new destination.
		case DogBehaviour.IdleWalkImTired:
			animation.CrossFade (idleAnimation.name);
			state.SetState (DogBehaviour.IdleWalk);
			break;
		// Alert is a one-frame entry state: after one Alert step it picks barking or growling with
		// even odds, passing that clip's length.
		case DogBehaviour.Alert:
			Alert ();
			animation.CrossFade (alertTransitionAnimation.name);
			float ran = Random.value;
			if (ran < .5f)
			{
				state.SetState (DogBehaviour.AlertBarking, barkAnimation.length, true);
			}
			else
			{
				state.SetState (DogBehaviour.AlertGrowling, growlingAnimation.length, true);
			}

			break;
		case DogBehaviour.AlertBarking:
			Alert ();
			animation.CrossFade (barkAnimation.name);
			break;
		case DogBehaviour.AlertGrowling:
			Alert ();
			animation.CrossFade (growlingAnimation.name);
			break;
		case DogBehaviour.Chase:

			Chase ();
			animation.CrossFade (runAnimation.name);
			break;
		case DogBehaviour.ChaseMetal:
			ChaseMetal ();
			animation.CrossFade (runAnimation.name);
			break;
		// Like Alert, SniffMetal hands over to RealSniff straight away. Both are in one group, so
		// StartSniffMetal's timer and sound carry on.
		case DogBehaviour.SniffMetal:

			SniffMetal ();
			animation.CrossFade (transitionToSniffAnimation.name);
			state.SetState (DogBehaviour.RealSniff, sniffAnimationLength, true);
			break;
		case DogBehaviour.RealSniff:

			SniffMetal ();
			animation.CrossFade (sniffAnimation.name);
			break;
		case DogBehaviour.Attack:

			Attack ();
			animation.CrossFade (attackAnimation.name);
			break;
		// Eating states keep running Attack, so the dog stays on the player and can leave eating
		// when the player gets away.
		case DogBehaviour.Eating:

			Attack ();
			animation.CrossFade (transitionToEatAnimation.name);
			break;
		case DogBehaviour.RealEating:

			Attack ();
			animation.CrossFade (eatingAnimation.name);
			break;
		case DogBehaviour.Died:

			// Disabling this component stops Update, so the death crossfade is issued once and the
			// dog stays in Died.
			animation.CrossFade (deathAnimation.name);
			GetComponent<DogAI> ().enabled = false;
			break;
		default:
			break;
		}
		Debug.DrawLine (transform.position, walkDestination, Color.green);
	}
	
	void TryToSpotPlayer ()
	{
		// Aims one unit above the player's pivot.
		Vector3 playerDir = player.position + Vector3.up - transform.position;
		// Only the XZ components are compared, so height differences don't affect the view cone; a
		// player straight behind gives 180 degrees and is never seen.
		float angleToPlayer = Vector2.Angle (new Vector2 (playerDir.x, playerDir.z), new Vector2 (transform.forward.x, transform.forward.z));
		if (angleToPlayer < veiwingAngle / 2)
		{
			Ray ray = new Ray (transform.position, playerDir);
			RaycastHit hit = new RaycastHit ();
			// The mask filters what the ray can hit; range is unlimited here, and maxSpotDistance
			// is applied below.
			if (Physics.Raycast (ray, out hit, 999999.9f, playerLayerMask))
			{

				if (hit.collider.gameObject.layer == LayerMask.NameToLayer ("Player") || hit.collider.gameObject.layer == LayerMask.NameToLayer ("Body"))
				{
					noiseAlert = false;
					canSee = true;
					Debug.DrawLine (transform.position, hit.point, Color.magenta);
					// Stores the hit collider's transform position, not the hit point; Chase heads
					// for it.
					lastSpotPos = hit.collider.transform.position;
					// canSee is set at any distance, but only a sighting within maxSpotDistance
					// starts Alert. It also needs the dog not already alerted, chasing, attacking
					// or eating.
					if (hit.distance < maxSpotDistance 
						&& state.GetState () != DogBehaviour.Chase 
						&& state.GetState () != DogBehaviour.Alert 
						&& state.GetState () != DogBehaviour.AlertBarking 
						&& state.GetState () != DogBehaviour.AlertGrowling
						&& !state.isState(DogBehaviour.Attack)
						&& !state.isState(DogBehaviour.Eating)
						&& !state.isState(DogBehaviour.RealEating)
					    )
					{
						state.SetState (DogBehaviour.Alert, 0f, true);
					}
				}
				else
				{
					canSee = false;
				}
			}
			else
			{
				canSee = false;
			}
		}
		else
		{
			canSee = false;
		}
	}

	/// <summary>
	/// Walks back to where the dog stood in Start.
	/// </summary>
	void StartIdleStand ()
	{
		agent.Resume ();
		agent.speed = walkSpeed;
		agent.SetDestination (startDestination);
	}

	void EndIdleStand ()
	{
		agent.Stop (true);
		agent.ResetPath ();
	}

	void IdleStand ()
	{
		// Once back at the start point it idles and turns toward its starting facing.
		if (agent.remainingDistance <= .01f)
		{
			animation.CrossFade(idleAnimation.name);
			transform.forward = Vector3.RotateTowards (transform.forward, startDir, maxTurnSpeed, maxTurnSpeed);
		}
		else
		{
			animation.CrossFade (runAnimation.name);
		}
	}

	/// <summary>
	/// Picks a random yaw of 0 to 360 degrees. Untethered dogs rotate their current walkDir and go
	/// 10 to 15 units from where they stand. Tethered dogs go from the pole in that direction a
	/// random 0 to chainLength; with chainLength 10 and Random.value 0.3 the target is 3 units from
	/// the pole.
	/// </summary>
	void StartIdleWalk ()
	{
		agent.Resume ();
		Quaternion rot = Quaternion.AngleAxis (Mathf.Lerp (0, 360, Random.value), Vector3.up);
		float dist = 0;
		if (pole == null || chainLength < 0)
		{
			dist = Mathf.Lerp (minWalkDistance, maxWalkDistance, Random.value);
			walkDir = rot * walkDir;
			walkDestination = transform.position + walkDir.normalized * dist;
		}
		else
		{
			dist = Mathf.Lerp (0, chainLength, Random.value);
			walkDir = rot * Vector3.forward;
			walkDestination = pole.position + walkDir.normalized * dist;
		}
		agent.speed = walkSpeed;
		agent.SetDestination (walkDestination);
	}

	void EndIdleWalk ()
	{
		agent.Stop (true);
		agent.ResetPath ();
	}

	/// <summary>
	/// Ends the walk on arrival, or when a tethered dog is at or past the chain radius and heading
	/// more than 90 degrees away from the pole.
	/// </summary>
	void IdleWalk ()
	{
		if (agent.remainingDistance <= 0.01f)
		{
			IdleEnd ();
		}
		else if (pole != null)
		{
			Vector3 poleDir = pole.position - transform.position;
			walkDir = (agent.nextPosition - transform.position).normalized;
			if (chainLength > 0)
			{
				if ((transform.position - pole.position).magnitude >= chainLength && Vector2.Angle (new Vector2 (walkDir.x, walkDir.z), new Vector2 (poleDir.x, poleDir.z)) > 90)
				{
					IdleEnd ();
				}
			}
		}
	}

	/// <summary>
	/// Guarded so a second call doesn't re-enter Died. The length is infinite, and ForceState is
	/// used instead of SetState.
	/// </summary>
	public void killed(){
		if (!state.isState (DogBehaviour.Died)) {
			state.ForceState (DogBehaviour.Died, float.PositiveInfinity);
		}
	}

	/// <summary>
	/// Walking dogs rest in IdleWalkImTired; the integer Random.Range(1, 5) gives a length of 1 to
	/// 4.
	/// </summary>
	void IdleEnd ()
	{
		float ran = Random.value;
		if (isStanding)
		{
			state.SetState (DogBehaviour.IdleStand, 0f, true);
		}
		else
		{
			state.SetState (DogBehaviour.IdleWalkImTired, Random.Range (1, 5), true);
		}
	}

	/// <summary>
	/// Runs only when entering Alert from outside the alert group, so the timer isn't reset by
	/// barking or growling.
	/// </summary>
	void StartAlert ()
	{
		alertTime = Time.time;
	}

	void EndAlert ()
	{
		noiseAlert = false;
	}

	/// <summary>
	/// After a noise, the dog faces the noise until alertWaitTime passes, then returns to idle.
	/// After a sighting, losing sight forces Chase. Otherwise it turns to the player and attacks
	/// within attackDistance. It chases when the player faces away from it (angle between
	/// dog-to-player and player forward under 90 degrees) and the tether allows.
	/// </summary>
	void Alert ()
	{
		if (noiseAlert)
		{
			if (Time.time - alertTime > alertWaitTime)
			{
				if (isStanding)
				{
					state.SetState (DogBehaviour.IdleStand, 0f, true);
				}
				else
				{
					state.SetState (DogBehaviour.IdleWalk, 0f, true);
				}
			}
			else
			{
				transform.forward = Vector3.RotateTowards (transform.forward, new Vector3 (noiseDirection.x, 0, noiseDirection.z), maxTurnSpeed, maxTurnSpeed);
			}
		}
		else
		{
			if (!canSee)
			{
				state.ForceState (DogBehaviour.Chase, 0);
			}
			else
			{
				Vector3 playerDir = player.position - transform.position;
				transform.forward = Vector3.RotateTowards (transform.forward, new Vector3 (playerDir.x, 0, playerDir.z), maxTurnSpeed, maxTurnSpeed);
				if (playerDir.magnitude <= attackDistance)
				{
					state.SetState (DogBehaviour.Attack, attackAnimation.length, true);
				}
				else if (Vector2.Angle (new Vector2 (playerDir.x, playerDir.z), new Vector2 (player.forward.x, player.forward.z)) < 90 && CanChase ())
				{
					state.ForceState (DogBehaviour.Chase, 0);
				}
			}
		}
	}

	void StartAttack ()
	{
		agent.Resume ();
	}

	void EndAttack ()
	{
		agent.Stop (true);
		agent.ResetPath ();
	}

	/// <summary>
	/// Turns to the player and moves toward a point preferedAttackDistance short of them. With a
	/// pole it clamps that point to the chain radius: if it is 12 units from the pole and
	/// chainLength is 10, the target becomes 10 units out in the same direction.
	/// </summary>
	void Attack ()
	{
		Vector3 playerDir = player.position - transform.position;
		playerDir = new Vector3 (playerDir.x, 0, playerDir.z);
		transform.forward = Vector3.RotateTowards (transform.forward, playerDir, maxTurnSpeed, maxTurnSpeed);
		Vector3 toMe = (transform.position - player.position).normalized;
		if (pole != null)
		{
			Vector3 nextPos = player.position + toMe * preferedAttackDistance - pole.position;
			if (nextPos.magnitude > chainLength)
			{
				MoveTo (pole.position + nextPos.normalized * chainLength, chaseSpeed);
			}
			else
			{
				MoveTo (player.position + toMe * preferedAttackDistance, attackRunSpeed);
			}
		}
		else
		{
			MoveTo (player.position + toMe * preferedAttackDistance, attackRunSpeed);

		}
		// playerDir is flattened, so only horizontal distance counts. Out of reach, an eating dog
		// goes idle; an attacking one chases if CanChase allows, otherwise re-alerts.
		if (playerDir.magnitude >= attackDistance)
		{
			if (state.isState(DogBehaviour.Eating) || state.isState(DogBehaviour.RealEating))
			{
				if (isStanding)
				{
					state.ForceState (DogBehaviour.IdleStand, 0);
				}
				else
				{
					state.ForceState (DogBehaviour.IdleWalk, 0);
				}
			}
			else if (CanChase ())
			{
				state.ForceState (DogBehaviour.Chase, 0);
			}
			else
			{
				state.SetState (DogBehaviour.Alert, 0f, true);
			}
		}
		else
		{
			// While in reach the sequence moves Attack to Eating to RealEating, each step given
			// its clip's length.
			if (state.isState (DogBehaviour.Attack))
			{
				state.SetState (DogBehaviour.Eating, transitionToEatAnimation.length, true);
			}
			else if (state.isState (DogBehaviour.Eating))
			{
				state.SetState (DogBehaviour.RealEating, eatingAnimation.length, true);
			}
		}
	}

	public void AttackHitting ()
	{
		// Requires a Health4Player component on the player.
		player.GetComponent<Health4Player>().Interact(-attackDamage, gameObject, CauseOfDeath.Dog);
	}

	void StartChase ()
	{
		agent.Resume ();
	}

	void EndChase ()
	{
		agent.Stop (true);
		agent.ResetPath ();
	}

	/// <summary>
	/// Gives up once the agent reaches its target without seeing the player; otherwise keeps
	/// steering to lastSpotPos and attacks when within attackDistance.
	/// </summary>
	void Chase ()
	{
		if (agent.remainingDistance <= .01f && !canSee)
		{
			if (isStanding)
			{
				state.SetState (DogBehaviour.IdleStand, 0f, true);
			}
			else
			{
				state.SetState (DogBehaviour.IdleWalk, 0f, true);
			}
		}
		else
		{
			if (pole != null)
			{
				// A target outside the tether is pulled onto the chain circle.
				Vector3 posInChain = lastSpotPos - pole.position;
				if (posInChain.magnitude > chainLength)
				{
					MoveTo (pole.position + posInChain.normalized * chainLength, chaseSpeed);
				}
				else
				{
					MoveTo (lastSpotPos, chaseSpeed);
				}
				// Within 0.1 of the chain's end the dog turns toward the target. Otherwise
				// posInChain is still target minus pole, and the chase ends when that exceeds 1.5
				// chain lengths; with chainLength 10 that is 15 units.
				if ((transform.position - pole.position).magnitude >= chainLength - 0.1f)
				{
					posInChain = lastSpotPos - transform.position;
					transform.forward = Vector3.RotateTowards (transform.forward, new Vector3 (posInChain.x, 0, posInChain.z), maxTurnSpeed, maxTurnSpeed);
				}
				else if (posInChain.magnitude > 1.5f * chainLength)
				{
					if (isStanding)
					{
						state.SetState (DogBehaviour.IdleStand, 0f, true);
					}
					else
					{
						state.SetState (DogBehaviour.IdleWalk, 0f, true);
					}
				}
			}
			else
			{
				MoveTo (lastSpotPos, chaseSpeed);
			}
			Vector3 playerDir = player.position - transform.position;
			if (playerDir.magnitude <= attackDistance)
			{
				state.SetState (DogBehaviour.Attack, attackAnimation.length, true);
			}
		}
	}

	/// <summary>
	/// Returns false only for a tethered dog with a positive chainLength that is at or past the
	/// radius and whose one-unit step along forward would not bring it closer to the pole.
	/// </summary>
	bool CanChase ()
	{
		if (pole == null)
		{
			return true;
		}
		Vector3 posDir = pole.position - transform.position;
		Vector3 newPos = transform.position + transform.forward;
		Vector3 newPosDir = pole.position - newPos;
		if (chainLength > 0)
		{
			if ((transform.position - pole.position).magnitude >= chainLength && newPosDir.magnitude >= posDir.magnitude)
			{
				return false;
			}
		}
		return true;
	}

	void MoveTo (Vector3 pos, float speed)
	{
		agent.speed = speed;
		agent.SetDestination (pos);
	}

	void StartChaseMetal ()
	{
		chaseMetalTime = chaseMetalLength;
		agent.Resume ();
	}

	void EndChaseMetal ()
	{
		agent.Stop (true);
		agent.ResetPath ();
	}

	/// <summary>
	/// Re-picks the nearest metal every frame; an empty array, or metals all 10000000 units or more
	/// away, leave index at -1 and send the dog to Alert.
	/// </summary>
	void ChaseMetal ()
	{
		int index = -1;
		float minDistance = 10000000;
		for (int i=0; i<metalsToChase.Length; i++)
		{
			if ((transform.position - metalsToChase[i].position).magnitude < minDistance)
			{
				minDistance = (transform.position - metalsToChase[i].position).magnitude;
				index = i;
			}
		}
		chaseMetalTime -= Time.deltaTime;
		if (index == -1)
		{
			state.SetState (DogBehaviour.Alert, 0f, true);
		}
		else
		{
			Vector3 metalDir = metalsToChase[index].position - transform.position;
			transform.forward = Vector3.RotateTowards (transform.forward, new Vector3 (metalDir.x, 0, metalDir.z), maxTurnSpeed, maxTurnSpeed);
			if (CanChase ())
			{
				if (pole != null)
				{
					Vector3 nextPos = metalsToChase[index].position - pole.position;
					if (nextPos.magnitude > chainLength)
					{
						MoveTo (pole.position + nextPos.normalized * chainLength, chaseSpeed);
					}
					else
					{
						MoveTo (metalsToChase[index].position, chaseSpeed);
					}
				}
				else
				{
					MoveTo (metalsToChase[index].position, chaseSpeed);
				}
			}
			// Reaching sniffDistance starts sniffing. Otherwise the chase ends when the tether
			// blocks it or chaseMetalTime runs out.
			if ((metalsToChase[index].position - transform.position).magnitude <= sniffDistance)
			{
				state.SetState (DogBehaviour.SniffMetal, transitionToSniffAnimation.length, true);
			}
			else if (!CanChase () || chaseMetalTime <= 0)
			{
				if (isStanding)
				{
					state.SetState (DogBehaviour.IdleStand, 0f, true);
				}
				else
				{
					state.SetState (DogBehaviour.IdleWalk, 0f, true);
				}
			}
		}
	}

	/// <summary>
	/// Sets the countdown once for the whole SniffMetal/RealSniff pair.
	/// </summary>
	void StartSniffMetal ()
	{
		audio.clip = sniff;
		audio.Play ();
		sniffTime = sniffAnimationLength;
	}

	void EndSniffMetal ()
	{
		audio.Stop ();
	}

	/// <summary>
	/// Counts down by frame time and returns to idle when the countdown reaches zero or below.
	/// </summary>
	void SniffMetal ()
	{
		if (sniffTime <= 0)
		{
			if (isStanding)
			{
				state.SetState (DogBehaviour.IdleStand, 0f, true);
			}
			else
			{
				state.SetState (DogBehaviour.IdleWalk, 0f, true);
			}
		}
		else
		{
			sniffTime -= Time.deltaTime;
		}
	}

	void PlayerDischarging (Transform[] metalsDischarging)
	{
		// Ignored when the array is empty or the dog is attacking or eating.
		if (metalsDischarging.Length > 0 && !state.isState(DogBehaviour.Attack) && !state.isState(DogBehaviour.Eating) && !state.isState(DogBehaviour.RealEating))
		{
			print ("noiseAlert: " + noiseAlert);
			print ("state: " + state.GetState ());
			metalsToChase = metalsDischarging;
			// A sight-based alert, or a chase, switches to chasing the metal at once.
			if ((state.GetState () == DogBehaviour.Alert || state.GetState () == DogBehaviour.AlertBarking || state.GetState () == DogBehaviour.AlertGrowling) && !noiseAlert
			    || (state.GetState () == DogBehaviour.Chase || state.GetState () == DogBehaviour.Attack))
			{
				state.ForceState (DogBehaviour.ChaseMetal, 0);
			}
			else if (Vector3.Distance (player.position, transform.position) < soundAlertRadius 
			         && state.GetState () != DogBehaviour.Alert 
			         && state.GetState () != DogBehaviour.AlertBarking 
			         && state.GetState () != DogBehaviour.AlertGrowling 
			         && state.GetState () != DogBehaviour.ChaseMetal 
			         && state.GetState () != DogBehaviour.SniffMetal)
			{
				noiseAlert = true;
				noiseDirection = (player.position - transform.position).normalized;
				state.SetState (DogBehaviour.Alert, 0f, true);
			}
		}
	}

	void OnStateChange (DogBehaviour oldState, DogBehaviour newState, float len)
	{
		// Moves inside the alert, sniff or attack group return before the second switch, so
		// neither end nor start actions run for them.
		switch (oldState)
		{
		case DogBehaviour.IdleStand:
			EndIdleStand ();
			break;
		case DogBehaviour.IdleWalk:
			EndIdleWalk ();
			break;
		case DogBehaviour.IdleWalkImTired:
			break;
		case DogBehaviour.Alert:
		case DogBehaviour.AlertBarking:
		case DogBehaviour.AlertGrowling:
			if (newState != DogBehaviour.Alert && newState != DogBehaviour.AlertBarking && newState != DogBehaviour.AlertGrowling)
				EndAlert ();
			else
				return;
			break;
		case DogBehaviour.Chase:
			EndChase ();
			break;
		case DogBehaviour.RealSniff:
		case DogBehaviour.SniffMetal:
			if (newState != DogBehaviour.SniffMetal && newState != DogBehaviour.RealSniff)
				EndSniffMetal ();
			else
				return;
			break;
		case DogBehaviour.ChaseMetal:
			EndChaseMetal ();
			break;
		case DogBehaviour.Attack:
		case DogBehaviour.Eating:
		case DogBehaviour.RealEating:
			if (newState != DogBehaviour.Attack && newState != DogBehaviour.Eating && newState != DogBehaviour.RealEating)
				EndAttack ();
			else
				return;
			break;
		case DogBehaviour.Died:
			break;
		default:
			break;
		}
		// States not listed here, such as barking, growling, the tired pause and Died, have no
		// start action.
		switch (newState)
		{
		case DogBehaviour.IdleStand:
			StartIdleStand ();
			break;
		case DogBehaviour.IdleWalk:
			StartIdleWalk ();
			break;
		case DogBehaviour.Alert:
			StartAlert ();
			break;
		case DogBehaviour.Chase:
			StartChase ();
			break;
		case DogBehaviour.ChaseMetal:
			StartChaseMetal ();
			break;
		case DogBehaviour.SniffMetal:
			StartSniffMetal ();
			break;
		case DogBehaviour.Attack:
			StartAttack ();
			break;
		default:
			break;
		}
	}
}
