/*
 * Runs a scripted cutscene as a state machine driven from Update. When the Player first enters the
 * trigger, it locks control, slides the camera along a path, walks both children to the cans, and
 * brings the witch in after slideTime - 1 seconds. Each state cuts the camera between fixed shots
 * and queues narration with subtitles. A state advances when the narrator goes idle, a nav agent
 * arrives, or a delayed coroutine flips a flag or the state itself. Holding Return after the
 * trigger skips straight to the end, where control is restored and the scene objects are hidden.
 * The flags startIt, showGirl and showBoy are reused by several states, so their meaning depends
 * on the current state.
 */
using System.Collections;
using UnityEngine;

public class WitchCutScene : MonoBehaviour
{
    public enum witchSceneState
    {
        initialSlide,
        witchWalking,
        witchRotating,
        kidsReactingToWitch,
        witchCloseUp,
        boyCloseUp,
        witchGrappingGirl,
        witchZappingBoy,
        witchWalkingOff,
        boyEyesChange
    }

    /// <summary>
    /// Holds two tween targets in turn: the camera position where the pull path ended, and later
    /// the boy's position from before his short walk.
    /// </summary>
    private Vector3 helperPos = Vector3.zero;
    public float slideTime = 8;
    /// <summary>
    /// Duration in seconds of the camera move along WitchSuckPath while the sister is pulled.
    /// </summary>
    public float suckSLideTime = 2;
    /// <summary>
    /// Distance per second the sister moves toward carriedGirlPos during the pull.
    /// </summary>
    public float suckSpeed = 1;
    public float cameraFadeTime = 2;
    private CameraOrientedCharacterController player;
    private Transform female;
    private Camera mainCam;
    private float slideStartTime;
    private Vector3 slideLookTarget;
    public Transform Witch;
    public Transform carriedGirl;
    public Transform lightning;
    public Transform takeCansPos;
    public Transform takeCansFemalePos;
    public Transform trolley;
    public Transform witchStandPos;
    public Transform witchCam;
    public Transform boyCam;
    public Transform girlCam;
    public Transform kidsCam;
    public AudioClip StartAudio;
    public AudioClip witchApproachingAudio;
    public AudioClip witchCloseUpAudio;
    public AudioClip boyCloseUpAudio;
    public AudioClip witchGrappingGirlAudio;
    public AudioClip witchGrappingGirlAudio2;
    public AudioClip witchZappingBoyAudio;
    public AudioClip witchWalkOffAudio;
    public AudioClip boyEyesChangeAudio;
    public AudioClip girlDroppedCans;
    private bool isFurios = false;
    private bool witchGrappingDone = false;
    private bool eyesHasChanged = false;
    /// <summary>
    /// The sister's distance to carriedGirlPos on the previous frame; a larger next distance means
    /// the step would overshoot.
    /// </summary>
    private float lastMagnitude = 0;
    private Vector3 witchStartPos;
    /// <summary>
    /// Starts as initialSlide, the first enum member. From there it is changed only by StartWitch.
    /// </summary>
    private witchSceneState state;
    private bool triggerEntered = false;
    private bool startIt = false;
    private bool showGirl = false;
    private bool showBoy = false;
    private bool pushBack = false;
    private bool walk = false;
    private bool doIt = false;
    private NarratorManager manager;
    private bool show = false;
    private Subs s;
    private int incrementer = 0;

    private void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<CameraOrientedCharacterController>();
        manager = GameObject.FindGameObjectWithTag("NarratorManager").GetComponent<NarratorManager>();
        female = GameObject.FindGameObjectWithTag("Sister").transform;

        // Camera.main can be null, so mainCam stays unset in that case.
        if (mainCam == null && Camera.main != null)
        {
            mainCam = Camera.main;
        }
    }


    private void Update()
    {
        // Checked before the state branches, so the skip works in any state once the trigger
        // fired. It sets the same end flags as the normal finish and re-enables the camera and
        // control.
        if (triggerEntered && Input.GetKey(KeyCode.Return))
        {
            manager.stopCutScene();
            iTween.Stop(gameObject);

            if (GameObject.FindGameObjectWithTag("Sister") != null)
                GameObject.FindGameObjectWithTag("Sister").GetComponent<FemaleAI>().objectToFollow =
                    GameObject.FindGameObjectWithTag("Witch");
            player.transform.GetComponentInChildren<Magnet>().InitiallyCharged = true;
            player.transform.GetComponentInChildren<Magnet>().EyesOff();
            witchGrappingDone = true;
            eyesHasChanged = true;
            player.gameObject.GetComponent<ThirdPersonCamera>().BakePosition();
            player.gameObject.GetComponent<ThirdPersonCamera>().isEnabled = true;
            player.GetComponent<NavMeshAgent>().enabled = false;
            player.isControllable = true;
            // Deactivating this object stops Update and any running coroutines, so no later state
            // or timer fires after a skip.
            gameObject.SetActiveRecursively(false);
            Witch.gameObject.SetActiveRecursively(false);
            female.gameObject.SetActiveRecursively(false);
            lightning.gameObject.SetActiveRecursively(false);
            carriedGirl.gameObject.SetActiveRecursively(false);
            player.metWitch = true;
        }
        else if (state == witchSceneState.initialSlide && startIt && !manager.isPlaying())
        {
            // doIt lets the walk-to-cans branch below run. Clearing startIt makes this intro
            // narration queue only once.
            doIt = true;
            startIt = false;

            var narr = new Narration();
            narr.audio = StartAudio;
            narr.subs.Add(new Subtitle(6, 0));
            manager.AddClipToQue(narr);
            walkToTakeCans();
        }
        else if (state == witchSceneState.initialSlide && triggerEntered && doIt)
        {
            // While the state is still initialSlide, the player's agent is switched off on arrival
            // and he then turns toward the trolley. Replacing the y with his own forward.y keeps
            // the turn level. RotateTowards limits each turn to 0.03 radians per frame.
            if (player.GetComponent<NavMeshAgent>().enabled
                && player.GetComponent<NavMeshAgent>().remainingDistance <= 0.01f)
                player.GetComponent<NavMeshAgent>().enabled = false;
            else if (!player.GetComponent<NavMeshAgent>().enabled)
            {
                var playerToTrolley = trolley.position - player.transform.position;
                playerToTrolley = new Vector3(playerToTrolley.x, player.transform.forward.y, playerToTrolley.z);
                player.transform.forward =
                    Vector3.RotateTowards(player.transform.forward, playerToTrolley, 0.03f, 0.03f);
            }

            // The sister turns toward the trolley the same way once her agent reports arrival. Her
            // agent is never switched off here.
            if (female.GetComponent<NavMeshAgent>().remainingDistance <= 0.01f)
            {
                var femaleToTrolley = trolley.position - female.transform.position;
                femaleToTrolley = new Vector3(femaleToTrolley.x, female.transform.forward.y, femaleToTrolley.z);
                female.transform.forward =
                    Vector3.RotateTowards(female.transform.forward, femaleToTrolley, 0.03f, 0.03f);
            }
        }
        else if (state == witchSceneState.witchWalking
                 && Witch.GetComponent<NavMeshAgent>().remainingDistance <= 0.01f)
        {
            // The witch has stopped within 0.01 of witchStandPos, so she idles and starts turning
            // to face the boy.
            state = witchSceneState.witchRotating;
            Witch.GetComponent<WitchStates>().Idle();
        }
        else if (state == witchSceneState.witchRotating)
        {
            var witchToPlayer = player.transform.position - Witch.transform.position;
            witchToPlayer = new Vector3(witchToPlayer.x, Witch.forward.y, witchToPlayer.z);
            Witch.forward = Vector3.RotateTowards(Witch.forward, witchToPlayer, 0.03f, 0.03f);

            // At 5 degrees or less the kids face her and the camera cuts to kidsCam. kidsReacting
            // moves on to witchCloseUp after 2 seconds.
            if (Vector3.Angle(Witch.forward, witchToPlayer) <= 5)
            {
                state = witchSceneState.kidsReactingToWitch;
                player.transform.LookAt(Witch.transform.position);
                female.transform.LookAt(Witch.transform.position);
                mainCam.transform.position = kidsCam.position;
                mainCam.transform.rotation = kidsCam.rotation;
                StartCoroutine("kidsReacting");
            }
        }
        else if (state == witchSceneState.witchCloseUp && !manager.isPlaying() && !isFurios)
        {
            // Furios keeps isFurios true for 4.7 seconds. So the close-up lasts at least that
            // long, even if the narration ends sooner.
            female.GetComponent<FemaleAI>().StopMe();
            state = witchSceneState.boyCloseUp;
            Witch.GetComponent<WitchStates>().Idle();
            mainCam.transform.position = boyCam.position;
            mainCam.transform.rotation = boyCam.rotation;

            var narr = new Narration();
            narr.audio = boyCloseUpAudio;
            narr.subs.Add(new Subtitle(9, 0));
            narr.subs.Add(new Subtitle(10, 5));
            manager.AddClipToQue(narr);

            player.Talk(4.7f);
            // startIt is armed so the girl talks once, on the first frame of the girl shot. That
            // shot starts when SwitchToGirlCloseUp sets showGirl after 4.7 seconds.
            startIt = true;
            StartCoroutine("SwitchToGirlCloseUp", 4.7f);
        }
        else if (state == witchSceneState.boyCloseUp)
        {
            // Each frame the kids face the witch and the camera holds the girl or the boy shot.
            // When the narration ends, the kidnap starts.
            player.transform.LookAt(Witch.transform.position);
            female.transform.LookAt(Witch.transform.position);

            if (showGirl)
            {
                if (startIt)
                {
                    female.GetComponent<FemaleAI>().Talk(3);
                    startIt = false;
                }
                mainCam.transform.position = girlCam.position;
                mainCam.transform.rotation = girlCam.rotation;
            }
            else
            {
                mainCam.transform.position = boyCam.position;
                mainCam.transform.rotation = boyCam.rotation;
            }

            if (!manager.isPlaying())
            {
                showGirl = false;
                var narr = new Narration();
                narr.audio = witchGrappingGirlAudio;
                narr.subs.Add(new Subtitle(11, 0));
                narr.subs.Add(new Subtitle(12, 6.8f));
                narr.subs.Add(new Subtitle(13, 11.5f));
                manager.AddClipToQue(narr);

                state = witchSceneState.witchGrappingGirl;
                Witch.GetComponent<WitchStates>().Kidnap();
                // Seeds the overshoot test with the starting distance, so the first pull step has
                // a baseline to compare against.
                lastMagnitude = (carriedGirl.FindChild("carriedGirlPos").position - female.position).magnitude;
                slideStartTime = Time.time;
                iTween.MoveTo(mainCam.gameObject,
                    iTween.Hash("path", iTweenPath.GetPath("WitchSuckPath"), "time", suckSLideTime,
                        "looktarget", Witch.position, "easetype", "EaseInOutSine"));
                // The extra 0.2 seconds lets the path tween finish before showBoy triggers the cut
                // to the boy.
                StartCoroutine(SwitchToBoyCloseUp(suckSLideTime + 0.2f));
                // Rearmed for the first narration pause after the pull, where it starts the boy's
                // walk.
                startIt = true;
            }
        }
        else if (state == witchSceneState.witchGrappingGirl)
        {
            // showBoy saves where the path tween left the camera and cuts to the boy. Three
            // seconds later showGirl cuts to girlCam and tweens back to that saved spot. Both
            // flags are cleared, so each cut happens once.
            if (showBoy)
            {
                helperPos = mainCam.transform.position;
                showGirl = false;
                showBoy = false;
                mainCam.transform.position = boyCam.position;
                mainCam.transform.rotation = boyCam.rotation;
                StartCoroutine(SwitchToGirlCloseUp(3));
            }
            else if (showGirl)
            {
                showGirl = false;
                showBoy = false;
                mainCam.transform.position = girlCam.position;
                mainCam.transform.rotation = girlCam.rotation;
                iTween.MoveTo(mainCam.gameObject,
                    iTween.Hash("position", helperPos, "time", 4f, "looktarget", carriedGirl.position, "easetype",
                        "EaseInOutSine"));
            }

            player.transform.LookAt(Witch.transform.position);

            // Ends the walk started below, after the pull. helperPos then holds the boy's position from
            // before that walk, so he is pushed back there while the witch curses.
            if (player.GetComponent<NavMeshAgent>().enabled
                && player.GetComponent<NavMeshAgent>().remainingDistance <= 0.1f)
            {
                // Curse plays while the boy is tweened back over 0.5 seconds.
                player.GetComponent<NavMeshAgent>().enabled = false;
                Witch.GetComponent<WitchStates>().Curse();
                iTween.MoveTo(player.gameObject,
                    iTween.Hash("position", helperPos, "time", 0.5f, "looktarget", carriedGirl.position, "easetype",
                        iTween.EaseType.easeOutSine));
            }


            // Each frame the sister moves suckSpeed * deltaTime toward carriedGirlPos; at 1 unit
            // per second and 60 fps that is about 0.0167. The pull ends when the next step would
            // land farther away than last frame, or within 0.01. For example, with 0.005 left the
            // next distance is about 0.0117, which is larger, so she snaps to the point.
            if (!witchGrappingDone)
            {
                var nextPos = female.position +
                           (carriedGirl.FindChild("carriedGirlPos").position - female.position).normalized * suckSpeed *
                           Time.deltaTime;
                if (lastMagnitude < (carriedGirl.FindChild("carriedGirlPos").position - nextPos).magnitude ||
                    (carriedGirl.FindChild("carriedGirlPos").position - nextPos).magnitude < 0.01f)
                {
                    female.position = carriedGirl.FindChild("carriedGirlPos").position;
                    female.gameObject.SetActiveRecursively(false);
                    carriedGirl.gameObject.SetActiveRecursively(true);
                    // She is hidden and parented under carriedGirl, so she is carried along with
                    // it.
                    female.parent = carriedGirl;
                    Witch.GetComponent<WitchStates>().ForceCurseIdle();
                    witchGrappingDone = true;
                }
                else
                {
                    female.position = nextPos;
                    lastMagnitude = (carriedGirl.FindChild("carriedGirlPos").position - nextPos).magnitude;
                }
                // Turns her forward toward the direction from the witch to her, 0.03 radians per
                // frame.
                female.forward = Vector3.RotateTowards(female.forward, (female.position - Witch.position).normalized,
                    0.03f, 0.03f);
            }
            else if (!manager.isPlaying())
            {
                // At the first narration pause after the pull, startIt saves the boy's position
                // and walks him toward the ground point under girlCam. The check above then pushes
                // him back. At the next pause, the zap narration is queued and StartZap fires 10.5
                // seconds later, in time with the second subtitle.
                if (startIt)
                {
                    helperPos = player.transform.position;
                    startIt = false;
                    Narration narr = new Narration();
                    narr.audio = witchGrappingGirlAudio2;
                    narr.subs.Add(new Subtitle(14, 0));
                    manager.AddClipToQue(narr);
                    player.GetComponent<NavMeshAgent>().enabled = true;
                    // The destination takes girlCam's x and z with y set to 0.
                    player.GetComponent<NavMeshAgent>().SetDestination(new Vector3(
                        girlCam.position.x, 0, girlCam.position.z));
                }
                else
                {
                    player.GetComponent<NavMeshAgent>().enabled = false;
                    Narration narr = new Narration();
                    narr.audio = witchZappingBoyAudio;
                    narr.subs.Add(new Subtitle(15, 0));
                    narr.subs.Add(new Subtitle(19, 10.5f));
                    manager.AddClipToQue(narr);
                    StartCoroutine("StartZap", 10.5f);
                }
            }
        }
        else if (state == witchSceneState.witchZappingBoy)
        {
            // When the narration ends, the witch walks back to witchStartPos, recorded in
            // StartWitch, at speed 0.7 carrying the girl.
            player.transform.LookAt(Witch.transform.position);
            if (!manager.isPlaying())
            {
                Witch.GetComponent<NavMeshAgent>().speed = 0.7f;
                Witch.GetComponent<NavMeshAgent>().SetDestination(witchStartPos);
                state = witchSceneState.witchWalkingOff;
                Witch.GetComponent<WitchStates>().ForceWalkGirl();

                var narr = new Narration();
                narr.audio = witchWalkOffAudio;
                narr.subs.Add(new Subtitle(16, 0));
                manager.AddClipToQue(narr);
            }
        }
        else if (state == witchSceneState.witchWalkingOff)
        {
            // The witch is hidden as soon as the walk-off narration ends, whether or not her agent
            // has arrived.
            player.transform.LookAt(Witch.transform.position);
            if (!manager.isPlaying())
            {
                Witch.gameObject.SetActiveRecursively(false);
                mainCam.transform.position = boyCam.position;
                mainCam.transform.rotation = boyCam.rotation;

                StartCoroutine("ChangeEyes", 2f);
                state = witchSceneState.boyEyesChange;
            }
        }
        else if (state == witchSceneState.boyEyesChange)
        {
            // eyesHasChanged is set 4 seconds after ChangeEyes starts: 2 seconds with the eyes on,
            // then 2 more after they turn off.
            player.transform.LookAt(Witch.transform.position);
            if (eyesHasChanged)
            {
                player.gameObject.GetComponent<ThirdPersonCamera>().isEnabled = true;
                player.isControllable = true;
                player.metWitch = true;

                var narr = new Narration();
                narr.audio = girlDroppedCans;
                narr.subs.Add(new Subtitle(17, 0));
                narr.subs.Add(new Subtitle(18, 4.1f));
                manager.AddClipToQue(narr);

                gameObject.SetActiveRecursively(false);
            }
        }
    }

    /// <summary>
    /// Final link of the ChangeEyes chain. The flag it sets lets boyEyesChange hand control back.
    /// </summary>
    private IEnumerator EyesHasChanged(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        eyesHasChanged = true;
    }

    /// <summary>
    /// Turns the boy's eyes on for waitTime seconds, then off, then starts the last 2 second wait.
    /// </summary>
    private IEnumerator ChangeEyes(float waitTime)
    {
        player.transform.GetComponentInChildren<Magnet>().EyesOn();
        yield return new WaitForSeconds(waitTime);
        player.transform.GetComponentInChildren<Magnet>().EyesOff();
        StartCoroutine("EyesHasChanged", 2f);
    }

    /// <summary>
    /// Runs after the zap narration's 10.5 second delay. It switches to witchZappingBoy, which
    /// takes over from the grab branch, and starts the curse. The lightning follows 0.6 seconds
    /// later.
    /// </summary>
    private IEnumerator StartZap(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        state = witchSceneState.witchZappingBoy;
        Witch.GetComponent<WitchStates>().Curse();
        StartCoroutine("ZapBoy", 0.6f);
    }


    /// <summary>
    /// Shows the lightning aimed at the boy and charges his Magnet with the eyes on. EndZap hides
    /// the lightning again after 0.5 seconds.
    /// </summary>
    private IEnumerator ZapBoy(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        lightning.gameObject.SetActiveRecursively(true);
        lightning.LookAt(player.transform.position);
        player.transform.GetComponentInChildren<Magnet>().InitiallyCharged = true;
        player.transform.GetComponentInChildren<Magnet>().EyesOn();
        StartCoroutine("EndZap", 0.5f);
    }

    private IEnumerator EndZap(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        lightning.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Holds the kids' reaction shot for 2 seconds, then cuts to the witch close-up, queues its
    /// narration and starts the Furios timer.
    /// </summary>
    private IEnumerator kidsReacting()
    {
        yield return new WaitForSeconds(2f);
        state = witchSceneState.witchCloseUp;
        Witch.GetComponent<WitchStates>().Furious();
        mainCam.transform.position = witchCam.position;
        mainCam.transform.rotation = witchCam.rotation;

        var narr = new Narration();
        narr.audio = witchCloseUpAudio;
        narr.subs.Add(new Subtitle(8, 0));
        manager.AddClipToQue(narr);
        StartCoroutine("Furios");
    }

    /// <summary>
    /// Only raises the flag; the state branch in Update does the camera cut and clears the flag.
    /// </summary>
    private IEnumerator SwitchToGirlCloseUp(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        showGirl = true;
    }

    private IEnumerator SwitchToBoyCloseUp(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        showBoy = true;
    }

    private IEnumerator Furios()
    {
        isFurios = true;
        yield return new WaitForSeconds(4.7f);
        isFurios = false;
    }

    /// <summary>
    /// Started 1 second before the camera slide ends, so the witch appears while the camera is
    /// still moving. witchStartPos is recorded here for the walk-off later.
    /// </summary>
    private IEnumerator StartWitch(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        Narration narr = new Narration();
        narr.audio = witchApproachingAudio;
        narr.subs.Add(new Subtitle(7, 0));
        manager.AddClipToQue(narr);
        state = witchSceneState.witchWalking;
        Witch.gameObject.SetActiveRecursively(true);
        lightning.gameObject.SetActiveRecursively(false);
        carriedGirl.gameObject.SetActiveRecursively(false);
        witchStartPos = Witch.position;
        Witch.GetComponent<NavMeshAgent>().SetDestination(witchStandPos.position);
        Witch.GetComponent<WitchStates>().ForceWalk();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the first Player-layer entry counts. Disabling the collider as well keeps the
        // trigger from firing again.
        if (other.gameObject.layer == LayerMask.NameToLayer("Player") && !triggerEntered)
        {
            triggerEntered = true;
            collider.enabled = false;
            startIt = true;
            GameObject go = GameObject.FindGameObjectWithTag("RespawnManager");
            if (go != null)
            {
                go.GetComponent<RespawnManager>().SetCheckPoint(player.transform);
                go.GetComponent<RespawnManager>().SetWitchCutSceneDone();
            }
            // Scaling the move direction to almost zero stops the boy without losing which way he
            // was heading.
            player.SetMoveDirection(player.GetMoveDirection().normalized * 0.0001f);
            player.isControllable = false;
            // The agent is enabled here, but walkToTakeCans gives it a destination only after the
            // intro narration.
            player.GetComponent<NavMeshAgent>().enabled = true;
            slideLookTarget = player.transform.position +
                              new Vector3(0, player.gameObject.GetComponent<ThirdPersonCamera>().targetYOffset, 0);
            iTween.MoveTo(mainCam.gameObject,
                iTween.Hash("path", iTweenPath.GetPath("WitchScenePath"), "time", slideTime, "looktarget", player.transform,
                    "easetype", "EaseInOutSine"));
            player.gameObject.GetComponent<ThirdPersonCamera>().isEnabled = false;
            StartCoroutine("StartWitch", slideTime - 1);
        }
    }

    /// <summary>
    /// Clears the sister's follow target before giving her own destination, then sends both kids to
    /// their can positions.
    /// </summary>
    private void walkToTakeCans()
    {
        player.GetComponent<NavMeshAgent>().enabled = true;
        player.GetComponent<NavMeshAgent>().SetDestination(takeCansPos.position);
        female.GetComponent<FemaleAI>().objectToFollow = null;
        female.GetComponent<NavMeshAgent>().SetDestination(takeCansFemalePos.position);
    }
}
