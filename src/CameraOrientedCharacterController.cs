/*
 * Drives a player character each frame: it turns arrow-key or stick input into camera-relative
 * horizontal motion, adds gravity, jump and air-control speeds, moves the CharacterController,
 * then picks a CharacterState and cross-fades the matching animation clips. Update runs these
 * steps in a fixed order: input, UpdateSmoothedMovementDirection, ApplyGravity, ApplyJumping,
 * Move, state choice, animation, rotation and landing checks. The collision flags from each Move
 * feed IsGrounded for the next frame's helpers. The child Magnet component's mass decides whether
 * the character can jump, walks or runs, and how much its animations slow down. killed forces a
 * timed Dieing state, and Update then steps it through Died to Idle, fading the screen and
 * respawning at lastCheckPoint.
 */
using UnityEngine;

public class CameraOrientedCharacterController : MonoBehaviour {
    /// <summary>
    /// Added to lastCheckPoint on respawn, so the character reappears half a unit above the stored
    /// point.
    /// </summary>
    private Vector3 lastCheckPoint_offset = new Vector3(0, 0.5f, 0);

    public GameObject DeathByFenceEffect;
    public GameObject DeathByDogEffect;
    public GameObject DeathByMachineEffect;
    public GameObject DeathByMetalEffect;

    public AnimationClip idleAnimation;
    public AnimationClip idleTurnAnimation;
    public AnimationClip idleTalkAnimation;
    public AnimationClip walkAnimation;
    public AnimationClip runAnimation;
    public AnimationClip jumpPoseAnimation;
    public float walkMaxAnimationSpeed= 0.75f;
    public float trotMaxAnimationSpeed= 1.0f;
    public float runMaxAnimationSpeed= 1.0f;
    public float jumpAnimationSpeed= 1.15f;
    public float landAnimationSpeed= 1.0f;
    /// <summary>
    /// Magnet mass above this value turns real jumps into the lower fake jump (see Update and
    /// ApplyJumping).
    /// </summary>
    public float noJumpMass = 20;
    /// <summary>
    /// Multipliers applied to the run and walk animation speed caps for medium and heavy magnet
    /// mass; heavyWalkSpeedReduction also scales the actual walk speed for heavy mass.
    /// </summary>
    public float mediumRunSpeedReduction = 0.7f;
    public float heavyRunSpeedReduction = 0.4f;
    public float mediumWalkSpeedReduction = 0.8f;
    public float heavyWalkSpeedReduction = 0.6f;
    public AnimationClip deathAnimation;
    public AnimationClip deathDogFrontAnimation;
    public AnimationClip deathDogBackAnimation;
    private AnimationClip usedDeathAnimation;
    public AnimationClip demagIdleAnimation;
    public AnimationClip demagUpperAnimation;
    public AnimationClip demagRunAnimation;
    public AnimationClip pickupAnimation;
    public AnimationClip danceAnimation;
    public AnimationClip electroAnimation;
    public AnimationClip getHitRight;
    public AnimationClip getHitLeft;

    public Transform spine;
    public Transform spineIdle;
    /// <summary>
    /// Seconds added to each death clip's length to give the full Dieing duration passed to the
    /// state machine.
    /// </summary>
    public float timeBeforeRespaw = 2f;

    private float respawTimeout;

    public AnimationClip suckedAnimation;

    private Animation _animation;

    public GameObject gfx;
    public Vector3 lastCheckPoint;
    public Transform playerCamera;

    public float walkSpeed = 2.0f;
    public float trotSpeed = 4.0f;
    public float runSpeed = 6.0f;
    public float debugRunSpeed = 10.0f;

    private NarratorManager manager;
    public AudioClip DeadByDog, DeadByFence, DeadByMetal, DeadByKillMachine, DeathTheme, RespawnTheme;

    public float inAirControlAcceleration = 3.0f;

    public float jumpHeight = 0.5f;
    public float fakeJumpHeight = 0.5f;
    public float gravity = 20.0f;

    public float speedSmoothing = 10.0f;
    public float rotateSpeed = 500.0f;
    public float trotAfterSeconds = 3.0f;

    /// <summary>
    /// Holds the current CharacterState; transitions are requested through SetState and ForceState,
    /// sometimes with a duration in seconds.
    /// </summary>
    public StateMachine<CharacterState> _state;

    public bool metWitch;
    private string WitchLevelName = "PlayGroundEndScene";

    public bool canJump = true;
    private float lockCameraTimer;
    private float verticalSpeed;
    private float moveSpeed;
    private CollisionFlags collisionFlags;

    private bool jumping = false;
    private bool jumpingReachedApex = false;

    private bool movingBack = false;
    private bool isMoving = false;
    private float walkTimeStart = 0.0f;
    private float lastJumpStartHeight = 0.0f;
    private float lastGroundedTime;

    /// <summary>
    /// A jump cannot start again within 0.05 s of the last one, and a jump press stays buffered for
    /// 0.15 s so it still counts if the character touches ground shortly after.
    /// </summary>
    private float jumpRepeatTime = 0.05f;
    private float jumpTimeout=0.15f;
    private float groundedTimeout=0.25f;
    private Vector3 moveDirection = Vector3.zero;
    /// <summary>
    /// Starts far in the past so no buffered jump fires at startup.
    /// </summary>
    private float lastJumpButtonTime = -10.0f;
    private float lastJumpTime = -1.0f;
    public bool isMagnetized = false;
    private Magnet magnetController;
    private Vector3 inAirVelocity = Vector3.zero;
    public bool isControllable = true;
    private bool isAlive = true;
    public float mouseSensitivityX = 15;
    public bool IsAlive {
        get { return isAlive; }
    }
    private bool isDemag;

    public Vector3 avatarForwardVector;

    void Start() {
        // Awake must already have fetched _animation, because the clip setup below indexes it;
        // Unity runs Awake before Start, which guarantees this.
        playerCamera = Camera.main.transform;
        lastCheckPoint = this.transform.position;
        magnetController = this.gameObject.GetComponentInChildren<Magnet>();
        _state = new StateMachine<CharacterState>(CharacterState.Running);
        // ClampForever holds the last frame of these one-shot clips, so a death or jump pose stays
        // in place until another clip replaces it.
        _animation[jumpPoseAnimation.name].wrapMode = WrapMode.ClampForever;
        _animation[deathAnimation.name].wrapMode = WrapMode.ClampForever;
        _animation[pickupAnimation.name].wrapMode = WrapMode.ClampForever;
        // The pickup and demag clips go on layer 1 and are limited to the spine transforms, so
        // they play over the upper body while layer 0 keeps the legs walking, running or idling.
        _animation[pickupAnimation.name].AddMixingTransform(spine);
        _animation[pickupAnimation.name].layer = 1;
        _animation[demagIdleAnimation.name].wrapMode = WrapMode.ClampForever;
        _animation[demagIdleAnimation.name].AddMixingTransform(spineIdle);
        _animation[demagIdleAnimation.name].layer = 1;
        _animation[demagUpperAnimation.name].AddMixingTransform(spine);
        _animation[demagUpperAnimation.name].wrapMode = WrapMode.ClampForever;
        _animation[demagUpperAnimation.name].layer = 1;
        _animation[demagRunAnimation.name].wrapMode = WrapMode.ClampForever;
        _animation[deathDogBackAnimation.name].wrapMode = WrapMode.ClampForever;
        _animation[deathDogFrontAnimation.name].wrapMode = WrapMode.ClampForever;
        _animation[suckedAnimation.name].wrapMode = WrapMode.ClampForever;
        manager = GameObject.FindGameObjectWithTag("NarratorManager").GetComponent<NarratorManager>();
    }

    /// <summary>
    /// Forces the Talking state for the given number of seconds.
    /// </summary>
    public void Talk(float seconds) {
        _state.ForceState(CharacterState.Talking, seconds);
    }

    /// <summary>
    /// Chooses either hit side with equal chance and holds that state for exactly the length of the
    /// matching clip; Update zeroes movement while either hit state is active.
    /// </summary>
    public void getHit(GameObject src) {
        if (Random.value < 0.5) {
            _state.SetState(CharacterState.getHitRight, getHitRight.length, true);
        } else {
            _state.SetState(CharacterState.getHitLeft, getHitLeft.length, true);
        }
    }

    /// <summary>
    /// Ignores repeat kills while already dead, so effects, sounds and state changes happen once
    /// per death.
    /// </summary>
    public void killed(GameObject src, CauseOfDeath cause) {
        if (!isAlive) return;
        isAlive = false;
        
        Magnet magnetController = this.gameObject.GetComponentInChildren<Magnet>();
        // Saves the current charge so respawn can restore it, then discharges the magnet and
        // removes the tornado potion.
        magnetController.InitiallyChargedPrevState = magnetController.InitiallyCharged;
        magnetController.InitiallyCharged = false;
        magnetController.MagnetExplode(true);
        magnetController.haveTornadoPotion = false;

        switch (cause) {
            case CauseOfDeath.Metal:
                CreateEffect(src, DeathByMetalEffect);
                // The Dieing duration is clip length plus respawn wait; for example, a 1.5 s clip
                // with timeBeforeRespaw 2 gives 3.5 s before Update moves on to Died.
                _state.ForceState(CharacterState.Dieing, deathAnimation.length + timeBeforeRespaw);
                usedDeathAnimation = deathAnimation;
                break;
            case CauseOfDeath.Dog:
                CreateEffect(src, DeathByDogEffect);
                if (src != null) {
                    // A positive dot product between the facing direction and the direction to the
                    // source means the source is in front, so the front death clip is used;
                    // otherwise the back clip is used.
                    Vector3 diff = (src.transform.position - this.transform.position).normalized;
                    Debug.Log(Vector3.Dot(this.transform.forward, diff));
                    if (Vector3.Dot(this.transform.forward, diff) > 0) {
                        _state.ForceState(CharacterState.Dieing, deathDogFrontAnimation.length + timeBeforeRespaw);
                        usedDeathAnimation = deathDogFrontAnimation;
                    }
                    else {
                        _state.ForceState(CharacterState.Dieing, deathDogBackAnimation.length + timeBeforeRespaw);
                        usedDeathAnimation = deathDogBackAnimation;
                    }
                }
                else {
                    // With no source to compare against, the generic death clip is used.
                    _state.ForceState(CharacterState.Dieing, deathAnimation.length + timeBeforeRespaw);
                    usedDeathAnimation = deathAnimation;
                }
                break;
            case CauseOfDeath.KillMachine:
                CreateEffect(src, DeathByMachineEffect);
                _state.ForceState(CharacterState.Dieing, deathAnimation.length + timeBeforeRespaw);
                usedDeathAnimation = deathAnimation;
                break;
            case CauseOfDeath.Fence:
                CreateEffect(src, DeathByFenceEffect);
                // The electrocution clip is counted five times; for example, a 0.4 s clip gives
                // 0.4 × 5 + 2 = 4 s of Dieing.
                _state.ForceState(CharacterState.Dieing, electroAnimation.length * 5 + timeBeforeRespaw);
                usedDeathAnimation = electroAnimation;
                break;
            case CauseOfDeath.Witch:
                _state.SetState(CharacterState.Dieing, (deathAnimation.length + timeBeforeRespaw), true);
                usedDeathAnimation = deathAnimation;
                // A witch death stops all tweens and reloads the current level after a two-second
                // fade to black, instead of going through the checkpoint respawn in Update.
                iTween.Stop();
                CameraFade.StartAlphaFade(Color.black, false, 2, 0, () => { Application.LoadLevel(Application.loadedLevel); });
                break;
        }
        float narrationDelay = 0.7f;
        float narrationChance = 0.7f;
        // Narration is queued 70% of the time, but only when the narrator is neither playing nor
        // adding a clip. A witch death matches no narration case, so nothing is queued for it in
        // that branch.
        if (Random.value < narrationChance && !manager.isPlaying() && !manager.IsAdding()) {
            Narration sound = new Narration();
            switch (cause) {
                case CauseOfDeath.Metal:
                    sound.audio = DeadByMetal;
                    sound.subs.Add(new Subtitle(23, 0.0f));
                    manager.AddClipToQueWithDelay(sound, narrationDelay);
                    break;
                case CauseOfDeath.Dog:
                    sound.audio = DeadByDog;
                    sound.subs.Add(new Subtitle(24, 0.0f));
                    manager.AddClipToQueWithDelay(sound, narrationDelay);
                    break;
                case CauseOfDeath.KillMachine:
                    sound.audio = DeadByKillMachine;
                    sound.subs.Add(new Subtitle(26, 0.0f));
                    manager.AddClipToQueWithDelay(sound, narrationDelay);
                    break;
                case CauseOfDeath.Fence:
                    sound.audio = DeadByFence;
                    sound.subs.Add(new Subtitle(25, 0.0f));
                    manager.AddClipToQueWithDelay(sound, narrationDelay);
                    break;
                default:
                    break;
            }
        }
        else {
            audio.clip = DeathTheme;
            // The delay argument is counted in samples; 0.7 times the clip's frequency is 0.7
            // seconds' worth at that rate, which lines the theme up with the narration delay.
            audio.Play((ulong)(narrationDelay * audio.clip.frequency));
        }
    }

    /// <summary>
    /// Does nothing when no prefab is assigned for the cause. Otherwise it spawns the effect at the
    /// player and parents it to the player so it follows the character, then records the killing
    /// object on the effect.
    /// </summary>
    private void CreateEffect(GameObject source, GameObject effectPrefab) {
        if (effectPrefab == null) return;
        GameObject effect = (GameObject)Instantiate(effectPrefab);
        effect.transform.position = this.transform.position;
        effect.transform.parent = this.transform;
        effect.GetComponent<DeathEffect>().CauseOfDeath = source;
    }

    public bool IsDemag {
        get {
            return isDemag;
        }
        set {
           
            // transition to demagnetized running
            if (value == true && value!= isDemag && _state.isState(CharacterState.Running)) {
                float mult = runMaxAnimationSpeed;
                if (magnetController.charMass == InterpretedMass.medium) {
                    mult *= mediumRunSpeedReduction;
                }
                if (magnetController.charMass == InterpretedMass.heavy) {
                    mult *= heavyRunSpeedReduction;
                }
                _state.SetState(CharacterState.DemagRunning,demagRunAnimation.length / mult, true);
            }
            isDemag = value; 
        }
    }
    void mouseMovements() {
        if (isControllable) {
            // Turns the forward vector about the vertical axis by the mouse's horizontal axis
            // times the sensitivity; an axis value of 0.2 with sensitivity 15 turns it by 3
            // degrees this frame.
            avatarForwardVector =
                Quaternion.Euler(
                    0,
                    Input.GetAxis("Mouse X") * mouseSensitivityX,
                    0
                    )
                    * avatarForwardVector;
        }
        else {
            // A zero Euler rotation is the identity, so the vector stays unchanged while control
            // is disabled.
            avatarForwardVector =
                Quaternion.Euler(
                        0,
                        0,
                        0
                        )
                        * avatarForwardVector;
        }
    }

    void Update() {
        // Re-reads the magnet mass every frame, so picking up or dropping mass changes jumping
        // ability at once.
        if(this.gameObject.GetComponentInChildren<Magnet>().getMass() > noJumpMass) {
            canJump = false;
        } else {
            canJump = true;
        }

        // This branch runs only when the Dieing timer allows the switch to Died, that is, when
        // SetState returns true. A RespawnManager in the scene means a level reload; otherwise the
        // GUI fades out ahead of the checkpoint respawn below.
        if (_state.isState(CharacterState.Dieing) && _state.SetState(CharacterState.Died, 2.0f, true)) {
            if (GameObject.FindGameObjectWithTag("RespawnManager") != null) {
                iTween.Stop();
                CameraFade.StartAlphaFade(Color.black, false, 2, 0, () => { Application.LoadLevel(Application.loadedLevel); });
            }
            else {
                playerCamera.GetComponent<Gui>().FadeOut(2);
            }
        }
        // Checkpoint respawn runs only without a RespawnManager, once Died can give way to Idle.
        if (_state.isState(CharacterState.Died) && _state.SetState(CharacterState.Idle) && GameObject.FindGameObjectWithTag("RespawnManager") == null) {
            if (!isAlive) {
                GetComponent<Health4Player>().SetToMax();
            }
            playerCamera.GetComponent<Gui>().FadeIn(2);
            Debug.Log("Fading in");
            isAlive = true;
            Magnet magnetController = this.gameObject.GetComponentInChildren<Magnet>();
            this.audio.clip = RespawnTheme;
            // Starts the respawn theme one second's worth of samples later.
            this.audio.Play((ulong)audio.clip.frequency);
            // After meeting the witch the magnet always comes back charged; otherwise the charge
            // saved in killed is restored.
            if (metWitch) {
                magnetController.InitiallyCharged = true;
            }
            else {
                magnetController.InitiallyCharged = magnetController.InitiallyChargedPrevState;
            }

            magnetController.currentDischargePower = magnetController.dischargePower;
            Debug.Log("init charged: " + magnetController.InitiallyCharged);
            // Teleports to the checkpoint plus the upward offset; movement calculated this frame
            // still applies after this.
            this.transform.position = lastCheckPoint + lastCheckPoint_offset;
        }

        mouseMovements();

        if(!isAlive) {
            // Zeroing the input axes while dead keeps the stick and keys from steering the body
            // this frame.
            Input.ResetInputAxes();
        }

        // Only the press time is stored here; ApplyJumping decides later whether it becomes a
        // jump.
        if (Input.GetButtonDown("Jump") && isControllable) {
            lastJumpButtonTime = Time.time;
        }


        CharacterState newState = UpdateSmoothedMovementDirection();

        // While magnetized, gravity is skipped and movement is zeroed below, so the body is held
        // by whatever moves it in the SuckedUp state.
        if (!isMagnetized) {
            ApplyGravity();
        }
        ApplyJumping();

        // Calculate actual motion
        Vector3 movement = moveDirection * moveSpeed + new Vector3(0, verticalSpeed, 0) + inAirVelocity;
        movement *= Time.deltaTime;

        // Move the controller

        CharacterController controller = GetComponent<CharacterController>();
        if (isMagnetized) 
        {
            movement = Vector3.zero;
            _state.SetState(CharacterState.SuckedUp);
        }else if (
            (!isControllable) || 
            _state.isState(CharacterState.getHitLeft) ||
            _state.isState(CharacterState.getHitRight) || 
            !isAlive
            ) 
        {
            movement = Vector3.zero;
        }
        // The returned flags are kept so that IsGrounded reflects this move for the rest of the
        // frame and for the next frame's input and gravity steps.
        collisionFlags = controller.Move(movement);

        bool stateChosen = false;
        // A squared speed under 0.1 is a speed under about 0.32 units per second.
        if (controller.velocity.sqrMagnitude < 0.1f) { // почти не ездим
            // The idle choice is skipped only while SuckedUp is still active under control and
            // magnetism; after magnetism ends, SuckedUp may be replaced.
            if (!_state.isState(CharacterState.SuckedUp) || !isControllable || 
                (!isMagnetized && _state.isState(CharacterState.SuckedUp))) 
            {
                    // A moving NavMeshAgent, which moves the object outside controller.Move, still
                    // shows running.
                    if (GetComponent<NavMeshAgent>().enabled && GetComponent<NavMeshAgent>().velocity.magnitude > 0.1f) {
                        _state.SetState(CharacterState.Running);
                    } else {
                        // Passes Idle, IdleTurn and Dance with random timings: an integer from 2
                        // to 4 and one from 45 to 59 (the integer Random.Range excludes its upper
                        // bound), and the turn clip length times 1 or 2.
                        _state.SetState(
                            CharacterState.Idle,
                            CharacterState.IdleTurn,
                            CharacterState.Dance,
                            Random.Range(2, 5),
                            _animation[idleTurnAnimation.name].length * Random.Range(1, 3),
                            Random.Range(45, 60)
                       );
                    }
                    stateChosen = true;
            }
        }
        if (!stateChosen) {
            if (!newState.Equals(CharacterState.Idle)) {

                _state.SetState(newState);
            }
        }


        // ANIMATION sector
        if (_animation) {
            switch (_state.GetState()) {
                case CharacterState.Idle:
                    // Cross-fading without PlayMode.StopAll stops only the same layer, so the
                    // layer-1 demag clips keep playing over the upper body; the StopAll branch
                    // clears them.
                    if (isDemag && gameObject.GetComponentInChildren<Magnet>().InitiallyCharged) {
                        _animation.CrossFade(idleAnimation.name);
                        _animation.CrossFade(demagIdleAnimation.name);
                    } else {

                        _animation.CrossFade(idleAnimation.name, 0.3f, PlayMode.StopAll);
                    }
                    break;
                case CharacterState.IdleTurn:
                    if (isDemag && gameObject.GetComponentInChildren<Magnet>().InitiallyCharged) {
                        _animation.CrossFade(idleAnimation.name);
                        _animation.CrossFade(demagIdleAnimation.name);
                    } else {//turn only ignore demag
                        _animation.CrossFade(idleTurnAnimation.name, 0.3f, PlayMode.StopAll);
                    }
                    break;
                case CharacterState.Dance:
                    _animation.CrossFade(danceAnimation.name);
                    break;
                case CharacterState.Walking:
                    float decreasingWalkSpeed = walkMaxAnimationSpeed;
                    if (magnetController.charMass == InterpretedMass.medium) {
                        decreasingWalkSpeed *= mediumWalkSpeedReduction;
                    }
                    if (magnetController.charMass == InterpretedMass.heavy) {
                        decreasingWalkSpeed *= heavyWalkSpeedReduction;
                    }
                    // Animation speed follows actual speed but is capped by mass; for example,
                    // heavy mass caps walking at 0.75 × 0.6 = 0.45.
                    _animation[walkAnimation.name].speed = Mathf.Clamp(controller.velocity.magnitude, 0.0f, decreasingWalkSpeed );
                    if (isDemag && gameObject.GetComponentInChildren<Magnet>().InitiallyCharged) {
                        _animation.CrossFade(walkAnimation.name);
                    } else {
                        _animation.CrossFade(walkAnimation.name, 0.3f, PlayMode.StopAll);
                    }

                    break;
                case CharacterState.Running:
                    float decreasingRunSpeed = runMaxAnimationSpeed;
                    if (magnetController.charMass == InterpretedMass.medium) {
                        decreasingRunSpeed *= mediumRunSpeedReduction;
                    }
                    if (magnetController.charMass == InterpretedMass.heavy) {
                        decreasingRunSpeed *= heavyRunSpeedReduction;
                    }
                    _animation[runAnimation.name].speed = Mathf.Clamp(controller.velocity.magnitude, 0.0f, decreasingRunSpeed);
                    // When a NavMeshAgent drives the character, its velocity sets the run speed
                    // instead, capped by the unreduced maximum.
                    if(GetComponent<NavMeshAgent>().enabled){
                    _animation[runAnimation.name].speed = Mathf.Clamp(GetComponent<NavMeshAgent>().velocity.magnitude, 0.0f, runMaxAnimationSpeed);
                    }
                    if (isDemag && gameObject.GetComponentInChildren<Magnet>().InitiallyCharged) {
                        _animation.CrossFade(runAnimation.name);
                    } else {
                        _animation.CrossFade(runAnimation.name, 0.3f, PlayMode.StopAll);
                    }
                    break;
                case CharacterState.DemagRunning:
                    float demagRunSpeed = runMaxAnimationSpeed;
                    if (magnetController.charMass == InterpretedMass.medium) {
                        demagRunSpeed *= mediumRunSpeedReduction;
                    }
                    if (magnetController.charMass == InterpretedMass.heavy) {
                        demagRunSpeed *= heavyRunSpeedReduction;
                    }
                    _animation[demagRunAnimation.name].speed = Mathf.Clamp(controller.velocity.magnitude, 0.0f, demagRunSpeed);
                    _animation.CrossFade(demagRunAnimation.name);
                    _animation.CrossFade(demagUpperAnimation.name);
                    break;
                case CharacterState.DebugRunning:
                    // Scales the cap by the debug-to-normal speed ratio: 1 × 10 / 6 ≈ 1.67.
                    float debugRunAnimationSpeed = runMaxAnimationSpeed * debugRunSpeed / runSpeed;
                    _animation[runAnimation.name].speed = Mathf.Clamp(controller.velocity.magnitude, 0.0f, debugRunAnimationSpeed);
                    if (isDemag && gameObject.GetComponentInChildren<Magnet>().InitiallyCharged) {
                        _animation.CrossFade(runAnimation.name);
                    } else {
                        _animation.CrossFade(runAnimation.name, 0.3f, PlayMode.StopAll);
                    }

                    break;
                case CharacterState.Jumping:
                    if (!jumpingReachedApex) {
                        _animation[jumpPoseAnimation.name].speed = jumpAnimationSpeed;
                        if (isDemag && gameObject.GetComponentInChildren<Magnet>().InitiallyCharged) {
                            _animation.CrossFade(jumpPoseAnimation.name);
                        } else {
                            _animation.CrossFade(jumpPoseAnimation.name, 0.1f, PlayMode.StopAll);
                        }
                    } else {
                        _animation[jumpPoseAnimation.name].speed = landAnimationSpeed;
                        if (isDemag && gameObject.GetComponentInChildren<Magnet>().InitiallyCharged) {
                            _animation.CrossFade(jumpPoseAnimation.name);
                        } else {
                            _animation.CrossFade(jumpPoseAnimation.name, 0.1f, PlayMode.StopAll);
                        }

                    }
                    break;
                case CharacterState.Talking:
                    _animation.CrossFade(idleTalkAnimation.name);
                    break;
                case CharacterState.SuckedUp:
                    if (isDemag && gameObject.GetComponentInChildren<Magnet>().InitiallyCharged) {
                        // A negative speed plays the jump pose backwards while the demag
                        // upper-body clip plays on top.
                        _animation[jumpPoseAnimation.name].speed = -landAnimationSpeed;
                        _animation.CrossFade(jumpPoseAnimation.name);
                        _animation.CrossFade(demagUpperAnimation.name);
                    } else {
                        _animation.CrossFade(suckedAnimation.name, 0.3f, PlayMode.StopAll);
                    }
                    break;
                case CharacterState.PickUp:
                    if (controller.velocity.sqrMagnitude < 0.1f) {
                        _animation.CrossFade(idleAnimation.name);
                    } else {
                        _animation[runAnimation.name].speed = Mathf.Clamp(controller.velocity.magnitude, 0.0f, runMaxAnimationSpeed);
                        _animation.CrossFade(runAnimation.name);
                    }
                    // The pickup clip plays on layer 1 over the spine, while the base layer shows
                    // idle or running depending on speed.
                    _animation.CrossFade(pickupAnimation.name);
                    break;
                case CharacterState.Dieing:
                case CharacterState.Died:
                    _animation.CrossFade(usedDeathAnimation.name, 0.3f, PlayMode.StopAll);
                    break;

                case CharacterState.getHitLeft:
                    _animation.CrossFade(getHitLeft.name);
                    break;
                case CharacterState.getHitRight:
                    _animation.CrossFade(getHitRight.name);
                    break;
                case CharacterState.VictoryDance:
                    _animation.CrossFade("Boy and Girl voctory dance");
                    break;
                default:
                    if (isDemag && gameObject.GetComponentInChildren<Magnet>().InitiallyCharged) {
                        _animation.CrossFade(idleAnimation.name);
                    } else {
                        _animation.CrossFade(idleAnimation.name, 0.3f, PlayMode.StopAll);
                    }
                    break;
            }
        }

        if (IsGrounded())
        {
            // On the ground the character faces moveDirection, which only ever holds a normalized,
            // non-zero input direction or a value set through SetMoveDirection.
            transform.rotation = Quaternion.LookRotation(moveDirection);
        }
        else
        {
            Vector3 xzMovement = movement;
            xzMovement.y = 0;
            // In the air it faces its horizontal motion, but only when that motion is large enough
            // to give a clear direction.
            if (xzMovement.sqrMagnitude > 0.001f) {
                transform.rotation = Quaternion.LookRotation(xzMovement);
            }
        }

        // We are in jump mode but just became grounded
        if (IsGrounded()) {
            lastGroundedTime = Time.time;
            inAirVelocity = Vector3.zero;
            if (jumping) {
                jumping = false;
                SendMessage("DidLand", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
    /// <summary>
    /// Lets other code set the facing and travel direction used for ground motion and rotation.
    /// </summary>
    public void SetMoveDirection(Vector3 dir) 
    {
        moveDirection = dir;
    }
    public Vector3 GetMoveDirection() {
        return moveDirection;
    }
    public void VictoryDance() {
        // A duration of 99999 seconds keeps the dance in place for practical purposes.
        _state.SetState(CharacterState.VictoryDance, 99999, true);
    }

    void Awake() {
        moveDirection = transform.TransformDirection(Vector3.forward);
        avatarForwardVector = transform.TransformDirection(Vector3.forward);
        // The Animation component lives on the gfx child, not on this object.
        _animation = gfx.GetComponent<Animation>();
    }
    /// <summary>
    /// Reads input relative to the camera, updates moveDirection and the smoothed moveSpeed on the
    /// ground or air-control velocity in the air, and requests Running, Walking or DebugRunning
    /// directly on _state. The value it returns is always Idle.
    /// </summary>
    CharacterState UpdateSmoothedMovementDirection() {
        var newState = CharacterState.Idle;
        var grounded = IsGrounded();

        Vector3 forward = new Vector3(playerCamera.forward.x, 0, playerCamera.forward.z); // с оси камеры убрать проекцию на оси OXZ
        forward = forward.normalized; // make it a vector of length 1
        // The right vector keeps only its horizontal part, so targetDirection stays level.
        Vector3 right = new Vector3(playerCamera.right.x, 0, playerCamera.right.z);

        float v = Input.GetAxisRaw("Vertical");
        float h = Input.GetAxisRaw("Horizontal");

        if (!isControllable) {
            v = h = 0;
        }

        if (v < -0.2) {
            movingBack = true;
        }
        else {
            movingBack = false;
        }

        bool wasMoving = isMoving;
        // The 0.1 dead zone filters stick noise; a change between moving and not moving restarts
        // the camera lock timer below.
        isMoving = Mathf.Abs(h) > 0.1 || Mathf.Abs(v) > 0.1;

        Vector3 targetDirection = (h) * right + (v) * forward;

        if (grounded) {
            lockCameraTimer += Time.deltaTime;
            if (isMoving != wasMoving)
                lockCameraTimer = 0.0f;

            if (targetDirection != Vector3.zero) {
                moveDirection = targetDirection.normalized;
            }

            float smoothness = speedSmoothing * Time.deltaTime;
            // Diagonal input such as (1, 1) has magnitude about 1.41 and is clamped to 1, so
            // diagonals are no faster.
            float targetSpeed = Mathf.Min(targetDirection.magnitude, 1.0f);

            // The debug run applies only in the editor with the DebugRun axis held; builds always
            // use mass-based speeds.
            if (Input.GetAxisRaw("DebugRun") == 0 || !Application.isEditor) {
                // Light mass runs at runSpeed. Medium and heavy mass walk, and heavy mass walks at
                // walkSpeed × 0.6, that is 1.2 with the defaults.
                if (magnetController.charMass == InterpretedMass.light) { //normal run
                    float speed = runSpeed;
                    targetSpeed *= speed;
                    if (isMoving) {
                        _state.SetState(CharacterState.Running);
                    }
                }
                else { //walking forward
                    float speed = walkSpeed;
                    if(magnetController.charMass == InterpretedMass.heavy) {
                        speed *= heavyWalkSpeedReduction;
                    }
                    targetSpeed *= speed;
                    if (isMoving)
                        _state.SetState(CharacterState.Walking);
                }
            }
            else {
                targetSpeed *= debugRunSpeed;
                if (isMoving) {
                    _state.SetState(CharacterState.DebugRunning);
                }
            }
            // With speedSmoothing 10 at 60 fps, t is about 0.167, so the speed closes one sixth of
            // the remaining gap each frame.
            moveSpeed = Mathf.Lerp(moveSpeed, targetSpeed, smoothness);

            if (moveSpeed < walkSpeed * 0.3f) {
                walkTimeStart = Time.time;
            }
        }
        else {
            if (jumping) {
                lockCameraTimer = 0.0f;
            }
            if (isMoving)
                inAirVelocity += targetDirection.normalized * Time.deltaTime * inAirControlAcceleration;
        }
        return newState;
    }

    void ApplyJumping() {
        // Blocks a new jump within jumpRepeatTime of the last one.
        if (lastJumpTime + jumpRepeatTime > Time.time)
            return;
        // A press counts if it happened within jumpTimeout before a grounded frame. A fake jump
        // gives upward speed but sends no DidJump, so the jumping flag and Jumping state stay
        // unset for it.
        if (IsGrounded() && Time.time < lastJumpButtonTime + jumpTimeout) {
            if (canJump) {
                verticalSpeed = CalculateJumpVerticalSpeed(jumpHeight);
                SendMessage("DidJump", SendMessageOptions.DontRequireReceiver);
            } else {
                verticalSpeed = CalculateJumpVerticalSpeed(fakeJumpHeight);
            }
        }
    }

    void ApplyGravity() {
        // Gravity and apex detection run only while controllable, so vertical speed is frozen
        // otherwise.
        if (isControllable)  // don't move player at all if not controllable.
        {
            bool jumpButton = Input.GetButton("Jump");

            // The apex is the first frame in a jump where vertical speed is no longer positive; it
            // switches the jump pose to the landing speed.
            if (jumping && !jumpingReachedApex && verticalSpeed <= 0.0f) {
                jumpingReachedApex = true;
                SendMessage("DidJumpReachApex", SendMessageOptions.DontRequireReceiver);
            }

            if (IsGrounded())
                verticalSpeed = 0.0f;
            else
                verticalSpeed -= gravity * Time.deltaTime;
        }
    }

    /// <summary>
    /// Solves v² = 2gh for the launch speed; with jumpHeight 0.5 and gravity 20, v = √20 ≈ 4.47.
    /// </summary>
    float CalculateJumpVerticalSpeed(float targetJumpHeight) {
        // From the jump height and gravity we deduce the upwards speed 
        // for the character to reach at the apex.
        return Mathf.Sqrt(2 * targetJumpHeight * gravity);
    }

    /// <summary>
    /// Reached through the SendMessage call in ApplyJumping. Resetting lastJumpButtonTime uses up
    /// the buffered press so it cannot fire again.
    /// </summary>
    void DidJump() {
        jumping = true;
        jumpingReachedApex = false;
        lastJumpTime = Time.time;
        lastJumpStartHeight = transform.position.y;
        lastJumpButtonTime = -10f;
        _state.SetState(CharacterState.Jumping);
    }

    void OnControllerColliderHit(ControllerColliderHit hit) {
        if (hit.moveDirection.y > 0.01f)
            return;
    }
    float GetSpeed() {
        return moveSpeed;
    }
    public bool IsJumping() {
        return jumping;
    }
    /// <summary>
    /// Reflects the most recent controller.Move, so before this frame's move it reports the
    /// previous frame's contact.
    /// </summary>
    bool IsGrounded() {
        return (collisionFlags & CollisionFlags.CollidedBelow) != 0;
    }
    Vector3 GetDirection() {
        return moveDirection;
    }
    public bool IsMovingBackwards() {
        return movingBack;
    }
    public float GetLockCameraTimer() {
        return lockCameraTimer;
    }
    /// <summary>
    /// Reads the raw axes directly with a combined threshold of 0.5, unlike the 0.1 per-axis test
    /// behind isMoving.
    /// </summary>
    bool IsMoving() {
        return (Mathf.Abs(Input.GetAxisRaw("Vertical")) + Mathf.Abs(Input.GetAxisRaw("Horizontal")) > 0.5f && isControllable);
    }
    bool HasJumpReachedApex() {
        return jumpingReachedApex;
    }

    /// <summary>
    /// Stays true for groundedTimeout seconds after the last grounded frame, smoothing over brief
    /// losses of contact.
    /// </summary>
    bool IsGroundedWithTimeout() {
        return lastGroundedTime + groundedTimeout > Time.time;
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, which tags the object
    /// as the player.
    /// </summary>
    void Reset() {
        gameObject.tag = "Player";
    }
}
