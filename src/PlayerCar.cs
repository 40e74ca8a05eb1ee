/*
 * Drives the player's vehicle through six lanes (0 to 5). Keyboard or touch input moves a separate
 * controller body sideways, and a spring joint pulls the car after it, while FixedUpdate pins the
 * forward speed and tilts the body from lateral speed and acceleration. The first contact with a
 * Car-tagged object crashes the vehicle. It tells the hit vehicle or hazard and MainGame, frees
 * the parts to tumble, cuts the steering link, schedules the end of the GIF capture and caps the
 * video length. A video session starts with the game and is thrown away and restarted every 10
 * seconds until a crash. After the crash it is saved, either at the length cap or when a replay is
 * requested, and the recorder callbacks then open a fading replay overlay that can be shared.
 * Quick successive lane changes, or wheel slip after a crash, start skid marks and a squeal. The
 * marks are destroyed once they are stopped and far behind.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// RequireComponent guarantees the Rigidbody that Start fetches with GetComponent, and every
/// physics step and crash step reads it.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlayerCar : Car {

    /// <summary>
    /// Squeal states: OFF is silent and ON means the loop is playing. STOP is only set by the
    /// looper's StopCallback, so that the next CheckSkid stops the audio from the physics step.
    /// </summary>
    private const int SQUEAL_OFF = 0;
    private const int SQUEAL_ON = 1;
    private const int SQUEAL_STOP = 2;

    private const float HANDLING_ADJUST = 0f;
    private const float ROTATE_RATE = 0.667f;

    /// <summary>
    /// Recorder settings applied in Start. At the 30 fps requested in StartVideoRecording, a
    /// keyframe every 30 frames is one per second.
    /// </summary>
    private const int VIDEO_BITRATE = 2000000;
    private const int VIDEO_KEYFRAME_FRAME_FREQ = 30; // Every 1s
    /// <summary>
    /// Seconds CheckVideoRestart waits before it throws away a crash-free session and starts a new
    /// one, so the kept footage stays near the crash.
    /// </summary>
    private const int VIDEO_DISCARD_TIME_CHECK = 10; // 10 seconds
    /// <summary>
    /// Cap on a session's length, counted from videoRecordingStartTime. For example, a crash 7 s
    /// into a session makes CheckVideoMaxLength wait 18 s more.
    /// </summary>
    private const float VIDEO_MAX_LENGTH_SEC = 25.0f;

    private const string ANDROID_VIDEO_ENCODER_CLASS = "com.sollaza.unityvideoencoder.GrafikaTest";

    /// <summary>
    /// Lets the asynchronous recorder callbacks know what to do. Only RECORDING counts as
    /// recording. DISCARDING_FOR_RESTART makes the discard handler start a new session, and
    /// SAVING_TO_SHARE makes the completion handler open the replay.
    /// </summary>
    enum VideoState {
        NOT_RECORDING,
        RECORDING,
        DISCARDING_FOR_RESTART,
        DISCARDING_NO_RESTART,
        SAVING_TO_SHARE,
        SAVING_BECAUSE_MAX_LENGTH
    }

    private VideoState currentVideoState = VideoState.NOT_RECORDING;
    /// <summary>
    /// Time.time at the start of the latest session. Each restart resets it, so the length cap
    /// counts from the newest session only.
    /// </summary>
    private float videoRecordingStartTime;
    /// <summary>
    /// Set by HandleSessionComplete on iOS or Android and null until then. SaveGif and the share
    /// button both check it.
    /// </summary>
    private string videoCompleteFilename;

    /// <summary>
    /// Duration of the scripted Move slide, in seconds: 0.75 / 4.5 is about 0.167 s.
    /// </summary>
    public float laneSwitchTime = 0.75f / 4.5f;
    /// <summary>
    /// Forward speed along z, enforced on every physics step while not crashed. SetPlayerCar
    /// replaces it with 30 times the vehicle's factor.
    /// </summary>
    public float velocity = 30.0f;
    public GameObject floor;
    public GameObject wheelParent;
    public WheelCollider frontLeft;
    public WheelCollider frontRight;
    public GameObject stuffOnTruckParent;
    public HingeJoint trailerConnector;
    public CameraController cameraController;
    /// <summary>
    /// Copied from the selected vehicle. Only when it is true does CrashJoint give the trailer
    /// hinge a finite break force.
    /// </summary>
    private bool makeHingeBreakable;
    /// <summary>
    /// The trailer hinge limits become minus and plus this angle on crash, ±70 by default unless
    /// the vehicle supplies its own.
    /// </summary>
    private float hingeLimitAngle = 70f;

    public MainGame mainGameObject;

    /// <summary>
    /// Layers probed by the forward raycast in FixedUpdate to decide whether the car may rotate on
    /// impact.
    /// </summary>
    public LayerMask checkCarCollisionsLayers;

    public AudioClip squealClip;

    /// <summary>
    /// Set once by the first Car-tagged contact and not reset in this class. It gates input,
    /// steering, forward speed, skids and the video decisions.
    /// </summary>
    private bool crashed = false;
    /// <summary>
    /// The new keyword hides the inherited rigidbody member, so this cached component is the one
    /// used throughout.
    /// </summary>
    private new Rigidbody rigidbody;
    private Renderer rend;
    /// <summary>
    /// Scripted Move state: movingDirection is the slide in progress, and queuedMove is a single
    /// pending direction run when that slide ends.
    /// </summary>
    private Direction movingDirection = Direction.NONE;
    private Direction queuedMove = Direction.NONE;

    /// <summary>
    /// Lane indices run 0 to 5 because MoveTo and SetControllerPosition reject other values.
    /// currentLane belongs to the scripted Move path, while currentControllerLane is where the
    /// steering controller sits.
    /// </summary>
    private int currentLane = 3;
    private int currentControllerLane = 3;

    /// <summary>
    /// Read by Move for its destination x. MoveTo writes it before starting the coroutine.
    /// </summary>
    private int targetLane = 3;
    /// <summary>
    /// Kept so MoveTo can stop a slide in progress before starting another one.
    /// </summary>
    private IEnumerator moveRoutine;
    private Vector3 moveTarget;

    private MainGame mainGame;

    /// <summary>
    /// The spring joint joins the car and this body. Steering places the body's x at a lane, and
    /// the spring drags the car toward it.
    /// </summary>
    public GameObject playerController;
    public Rigidbody playerControllerRigidBody;
    public SpringJoint playerControllerSpringJoint;

    public GameObject skidPrefab;
    public GameObject bikeSkidPrefab;

    /// <summary>
    /// Captured in Start after SetPlayerCar has tuned the joint, so they are per-vehicle. The
    /// factor 1 makes maxSpring equal to normalSpring.
    /// </summary>
    private float maxDamping;
    private float maxSpring;
    private float normalSpring;

    /// <summary>
    /// TouchEvent sets this 0.1 s ahead when a press begins, and to the current time while the
    /// touch is held.
    /// </summary>
    private float lastHoldCheck = -1;
    /// <summary>
    /// SetControllerPosition compares against this: two accepted lane changes less than 0.425 s
    /// apart start a skid.
    /// </summary>
    private float lastMoveTime = -1; // time of last snap/swipe

    /// <summary>
    /// CheckSkid ends a skid 0.25 s after the latest StartSkid, so repeated lane changes keep one
    /// skid going.
    /// </summary>
    private float skidStartTime = -1;

    private AudioSource crashSound;

    /// <summary>
    /// The z gap between floor and car, captured in Start. LateUpdate keeps it constant so the
    /// floor travels with the car.
    /// </summary>
    private float floorOffset;

    private bool skidding = false;
    private GameObject currentSkid;
    /// <summary>
    /// Skid mark objects in spawn order, oldest first. FixedUpdate destroys from the front only.
    /// </summary>
    private LinkedList<GameObject> oldSkids = new LinkedList<GameObject>();

    private int crashTouchId = -1;

    /// <summary>
    /// Looping squeal player. It reports the end of its loop through StopCallback.
    /// </summary>
    private AudioLooper squeal;
    private int squealMode = SQUEAL_OFF;
    private AudioSource audioSource;

    string gifFilePath;

    /// <summary>
    /// Vehicle or hazard name for the share text. It stays null when no NonPlayerCar or RoadHazard
    /// is found, which selects the generic message.
    /// </summary>
    private string crashedIntoCarName = null;

    public iVidCapPro videoRecorder;

    public GifPreview gifPreview;

    /// <summary>
    /// Sources faded in by OnGameStart: this object's own AudioSource for index 0, otherwise the
    /// play-on-awake sources copied by SetPlayerCar.
    /// </summary>
    private List<AudioSource> carSounds = new List<AudioSource>();

    public MediaPlayerCtrl mediaPlayerCtrl;
    public GameObject replayTexture;
    public GameObject[] replayButtons;

    // Use this for initialization
    void Start () {
        rigidbody = GetComponent<Rigidbody>();
        rend = GetComponent<Renderer>();
        mainGame = mainGameObject.GetComponent<MainGame>();

        // Index 0 keeps this object's own model and only thirds its mass, the same factor
        // SetPlayerCar applies through ScaleAllMasses. Other indices swap in a prefab's mesh,
        // colliders, children and tuning.
        int currentCar = Constants.GetCurrentSelectedCar();
        if (currentCar > 0) {
            SetPlayerCar(currentCar);
        } else {
            rigidbody.mass = rigidbody.mass * (1f / 3f);
            carSounds.Add(GetComponent<AudioSource>());
        }

        //Stop car from rotating
        rigidbody.freezeRotation = true;

        //Lock the car parts rotation in order to avoid weirdness
        LockRotationRecursive(wheelParent.transform, true);

        // While driving, cargo colliders are off and their joints get an infinite break force. The
        // crash path turns the colliders back on with a force of 1000.
        if (stuffOnTruckParent != null) {
            ConfigureStuffOnVehicle(stuffOnTruckParent.transform, false, float.PositiveInfinity);
        }

        rigidbody.drag = 0.4f;
        rigidbody.angularDrag = 0.8f;

        // Puts the controller at lane 3 before the spring values below are read.
        SetControllerPosition(currentControllerLane);

        // Read after SetPlayerCar, so these hold the vehicle-specific spring and damper, which
        // UpdatePlayerControllerSpringDamping lerps between.
        normalSpring = playerControllerSpringJoint.spring;
        maxSpring = playerControllerSpringJoint.spring * 1f;
        maxDamping = playerControllerSpringJoint.damper;

        // Ramps the forward speed in over 30 frames instead of setting it at once.
        StartCoroutine(SetVelocity(new Vector3(0, 0, velocity)));

        crashSound = gameObject.AddComponent<AudioSource>();
        crashSound.clip = Resources.Load<AudioClip>("carCrash1");

        floorOffset = floor.transform.position.z - transform.position.z;

        // The looper calls StopCallback at its loop point. That only flags SQUEAL_STOP, and
        // CheckSkid performs the stop.
        squeal = new AudioLooper(squealClip, 0.093f, 0.33f, new AudioLooper.StopCallback(StopCallback));

        audioSource = gameObject.AddComponent<AudioSource>();
        squeal.Prepare(audioSource);

        gifFilePath = Application.temporaryCachePath + "/crash.gif";

        // These three callbacks drive the VideoState transitions. They arrive after
        // EndRecordingSession, not inside StopVideoRecording.
        videoRecorder.ConfigureVideoSettings(VIDEO_BITRATE, VIDEO_KEYFRAME_FRAME_FREQ);
        videoRecorder.RegisterSessionCompleteDelegate(HandleSessionComplete);
        videoRecorder.RegisterDiscardCompleteDelegate(HandleSessionDiscard);
        videoRecorder.RegisterSessionErrorDelegate(HandleSessionError);
    }

    /// <summary>
    /// Shared by the collision and trigger paths. Only the first Car-tagged contact crashes the
    /// vehicle. Car-tagged contacts after that do nothing, and other contacts after the crash only
    /// play an impact sound scaled by relative speed.
    /// </summary>
    void Collided(Collider other, Vector3 relativeVelocity) {
        if (other.CompareTag("Car")) {
            if (!crashed) {
                GameObject otherCarObj = other.gameObject;
                // The hit object itself is only checked for NonPlayerCar. The loop climbs parent
                // by parent, checking both components, and stops at the first match or at the
                // root.
                NonPlayerCar otherCar = other.gameObject.GetComponent<NonPlayerCar>();
                RoadHazard otherHazard = null;

                crashedIntoCarName = null;

                while (otherCar == null && otherHazard == null && otherCarObj != null) {
                    var parent = otherCarObj.transform.parent;
                    if (parent == null) break;
                    otherCarObj = parent.gameObject;
                    if (otherCarObj == null) break;
                    otherCar = otherCarObj.GetComponent<NonPlayerCar>();
                    otherHazard = otherCarObj.GetComponent<RoadHazard>();
                }

                // A NonPlayerCar on an object takes precedence over a RoadHazard found on the same
                // object.
                if (otherCar != null) {
                    crashedIntoCarName = otherCar.carName;
                    otherCar.DoCrash();
                } else if (otherHazard != null) {
                    crashedIntoCarName = otherHazard.hazardName;
                    otherHazard.DoCrash();
                }

                // Every object in the hierarchy goes to layer 0, and every Rigidbody gets gravity,
                // so the parts fall and collide as ordinary debris.
                SetAllDefaultRecursive(transform);
                crashed = true;
                crashTime = Time.time;
                // GameOver receives the impact velocity: relative velocity from a collision, or
                // the car's own velocity from a trigger.
                mainGame.GameOver(relativeVelocity);

                SetAllDefaultRecursive(transform);

                // Unfreezes rotation on every body under the car so the wreck can tumble.
                LockRotationRecursive(transform, false);

                if (skidParticles != null) skidParticles.Stop();

                // Cargo colliders come back with a break force of 1000. Pieces whose
                // JointBreakScript sets alwaysBreakOnCollision get 1 so they come loose at once.
                if (stuffOnTruckParent != null) {
                    ConfigureStuffOnVehicle(stuffOnTruckParent.transform, true, 1000);
                }

                if (trailerConnector != null) {
                    // See https://forum.unity3d.com/threads/break-hinge-joint-apply-limits-instead.167393/
                    // Apply larger limits to allow the object to fly backwards
                    JointLimits limits = trailerConnector.limits;
                    limits.min = -hingeLimitAngle;
                    limits.max = hingeLimitAngle;
                    trailerConnector.limits = limits;

                    // The hinge only becomes breakable, at 100000, when the vehicle set
                    // makeHingeBreakable. Otherwise it just swings within the widened limits.
                    CrashJoint(trailerConnector, makeHingeBreakable);
                }

                // Disconnect steering joint, needs to be a new empty rigidbody because you can't put null into the connectedBody for some reason.
                playerControllerSpringJoint.connectedBody = new Rigidbody();

                // FixedUpdate stops calling CheckSkid after the crash, so this last call ends a
                // skid that is already past 0.25 s. Update's slip check takes over from here.
                CheckSkid();

                // Literally just put in a random number to give the car stuff a spin
                float angle = UnityEngine.Random.Range(-15f, 15f);
                // Both wheels get the same random steer between -15 and 15 degrees. The null
                // checks cover vehicles without wheel colliders.
                if (frontLeft != null) {
                    frontLeft.steerAngle = angle;
                }
                if (frontRight != null) {
                    frontRight.steerAngle = angle;
                }

                // Schedules StopRecord of the GIF for 3 s after the crash.
                FinishGifRecording();

                // Cut the video off once it reaches the maximum length
                StartCoroutine(CheckVideoMaxLength());
            }
        } else if (crashed) {
            // Impact sound for debris hits after the crash, scaled by the size of the relative
            // velocity.
            Sound.PlayCrash(gameObject, relativeVelocity.magnitude);
        }
    }

    /**
     * Called when the car needs to react.
     */
    public void OnCollisionEnter(Collision collision) {
        Collided(collision.collider, collision.relativeVelocity);
    }

    /// <summary>
    /// Coins are destroyed and counted. A Car-tagged trigger crashes the car using its own
    /// velocity, since a trigger supplies no relative velocity.
    /// </summary>
    public void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Coin")) {
            Destroy(other.gameObject);
            mainGame.GotCoin();
        }

        if (other.CompareTag("Car")) {
            Collided(other, rigidbody.velocity);
        }
    }

    /// <summary>
    /// Escape quits and Space starts the game through the camera. Arrow input is ignored after a
    /// crash.
    /// </summary>
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        } else if (Input.GetKeyDown(KeyCode.Space)) {
            cameraController.StartGame();
        } else if (!crashed) {
            int y = 0;
            int x = 0;
            if (Input.GetKeyDown(KeyCode.UpArrow)) {
                y = 1;
            } else if (Input.GetKeyDown(KeyCode.DownArrow)) {
                y = -1;
            } else if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow)) {
                // Left and Right send Began on the press frame and Stationary on later held
                // frames, so a key acts as a snap and then as a held swipe.
                TouchEvent(Direction.RIGHT, Input.GetKeyDown(KeyCode.RightArrow) ? TouchPhase.Began : TouchPhase.Stationary);
            } else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow)) {
                TouchEvent(Direction.LEFT, Input.GetKeyDown(KeyCode.LeftArrow) ? TouchPhase.Began : TouchPhase.Stationary);
            }
        }

        // After a crash, squeal and marks follow front-left wheel slip. Sideways slip above 0.8
        // starts one mark, and dropping below 0.8 stops it. squealMode keeps it to one mark per
        // slip episode.
        if (crashed && frontLeft != null) {
            WheelHit hit = new WheelHit();
            frontLeft.GetGroundHit(out hit);

            if (squealMode != SQUEAL_ON && hit.sidewaysSlip > 0.8f) {
                squealMode = SQUEAL_ON;
                squeal.Play();
                currentSkid = Instantiate(skidPrefab);
                oldSkids.AddLast(currentSkid);

            } else if (squealMode == SQUEAL_ON && hit.sidewaysSlip < 0.8f) {
                squeal.Stop();
                squealMode = SQUEAL_OFF;
                SkidController skidController = currentSkid.GetComponent<SkidController>();
                skidController.Stop();
                currentSkid = null;
            }
        }
    }

    /// <summary>
    /// Tells which way the car still has to travel. A controller lane below the lane nearest the
    /// car gives LEFT and above gives RIGHT: for example, controller 2 with the car nearest lane 3
    /// gives LEFT.
    /// </summary>
    Direction GetCurrentDirection() {
        int closestLane = Constants.GetClosestLaneForPosition(rigidbody.position.x);

        if (currentControllerLane < closestLane) {
            return Direction.LEFT;
        } else if (currentControllerLane > closestLane) {
            return Direction.RIGHT;
        }

        return Direction.NONE;
    }

    /// <summary>
    /// yVelocity and wobbleVelocity hold the SmoothDampAngle state for yaw and roll. turnAngle and
    /// wobbleAngle are their limits, recomputed per vehicle in SetPlayerCar. lastVelocity is the
    /// previous step's velocity, used for lateral acceleration.
    /// </summary>
    float yVelocity;
    float turnAngle = 60f;
    float wobbleVelocity;
    float wobbleAngle = 90f;
    Vector3 lastVelocity = Vector3.zero;

    private void FixedUpdate() {
        if (!crashed) {
            // The skid timeout and the steering lead run before the velocity is overwritten.
            CheckSkid();
            AdjustSteering();

            // Vertical speed is zeroed and forward speed pinned each step, so only x is left to
            // the spring.
            rigidbody.velocity = new Vector3(rigidbody.velocity.x, 0, velocity);

            // Lateral speed from -10 to 10 maps onto yaw from -turnAngle to turnAngle, and Lerp
            // clamps outside that range. For example, x velocity 5 gives t 0.75, a 30 degree
            // target at turnAngle 60.
            float newAngleDestination = Mathf.Lerp(-turnAngle, turnAngle, (rigidbody.velocity.x + 10) / 20);
            float newAngle = Mathf.SmoothDampAngle(rigidbody.rotation.eulerAngles.y, newAngleDestination, ref yVelocity, 0.1f);

            float wobbleAngleZ = 0.0f;
            // Lateral acceleration from -90 to 90 per second maps onto roll from -wobbleAngle to
            // wobbleAngle. For example, 45 gives t 0.75, a 45 degree target at wobbleAngle 90.
            // Larger magnitudes clamp.
            float zRotateVelocity = (rigidbody.velocity.x - lastVelocity.x) / Time.fixedDeltaTime;
            wobbleAngleZ = Mathf.Lerp(-wobbleAngle, wobbleAngle, (zRotateVelocity + 90) / 180);
            wobbleAngleZ = Mathf.SmoothDampAngle(rigidbody.rotation.eulerAngles.z, wobbleAngleZ, ref wobbleVelocity, 0.25f);

            // Saved after the roll is computed, so the next step measures the change against this
            // one.
            lastVelocity = rigidbody.velocity;

            rigidbody.rotation = Quaternion.Euler(0, newAngle, wobbleAngleZ);

            // Keeps the controller level with the car in z so the spring pulls only sideways.
            playerControllerRigidBody.position = new Vector3(playerControllerRigidBody.position.x, playerControllerRigidBody.position.y, rigidbody.position.z);

            BoxCollider thisCollider = GetComponent<BoxCollider>();
            // The probe starts at the front face and reaches one step's travel plus 3, less half
            // the box length. For example, velocity 30, step 0.02 and box length 4 give 0.6 + 3 -
            // 2 = 1.6. A hit lets rotation free so the impact can spin the car.
            float raycastDistance = (velocity * Time.deltaTime) + 3f - (thisCollider.size.z / 2.0f);
            Vector3 raycastSource = transform.position + new Vector3(0f, 0.5f, thisCollider.size.z / 2.0f);
            if (Physics.Raycast(raycastSource, transform.forward, raycastDistance, checkCarCollisionsLayers)) {
                rigidbody.freezeRotation = false;
            } else {
                rigidbody.freezeRotation = true;
            }
        } else {
            // After the crash, each step hands the car's body to CheckPeopleRelease until the
            // people are released.
            if (crashed && people != null && !peopleReleased) {
                CheckPeopleRelease(rigidbody);
            }
        }

        // Remove old skids that are too far away
        var oldSkidsNode = oldSkids.First;
        // Pruning stops at the first mark that is within 128 units or still being drawn. A
        // still-active oldest mark therefore holds back every mark after it.
        while (oldSkidsNode != null && (transform.position.z - oldSkidsNode.Value.transform.position.z) > 128) {
            var skid = oldSkidsNode.Value.GetComponent<SkidController>();
            if (skid.IsStopped()) {
                oldSkids.RemoveFirst();
                Destroy(oldSkidsNode.Value);
                oldSkidsNode = oldSkids.First;
            } else {
                break;
            }
        }
    }

    /// <summary>
    /// Runs after the frame's physics and movement, so the floor matches the car's final z.
    /// </summary>
    void LateUpdate() {
        floor.transform.position = new Vector3(floor.transform.position.x, floor.transform.position.y, transform.position.z + floorOffset);
    }

    /// <summary>
    /// Scripted lane change started by MoveTo; the destination comes from targetLane. On completion
    /// it commits currentLane, clears the direction and starts one queued move.
    /// </summary>
    IEnumerator Move(int toLane) {
        float currentMoveTime = 0f;
        float moveToX = Constants.GetXPositionForLane(targetLane);
        float moveFromX = transform.position.x;

        while (currentMoveTime < laneSwitchTime) {
            // A crash abandons the slide but still runs the cleanup after the loop.
            if (crashed) break;

            currentMoveTime += Time.deltaTime;
            float t = currentMoveTime / laneSwitchTime;
            // Smootherstep 6t^5 - 15t^4 + 10t^3 starts and ends with zero speed. For example, t
            // 0.25 gives about 0.104 and t 0.5 gives 0.5. On the last frame t can pass 1, and Lerp
            // clamps so x lands on the target.
            float frac = t * t * t * (t * (6f * t - 15f) + 10f);

            float x = Mathf.Lerp(moveFromX, moveToX, frac);

            float angle;
            // Yaw rises with frac to turnAngle at the midpoint and falls back to 0 at the end. The
            // sign flips when moving toward smaller x.
            if (frac < 0.5) {
                angle = Mathf.Lerp(0f, turnAngle, frac * 2);
            }
            else {
                angle = Mathf.Lerp(0f, turnAngle, (1 - frac) * 2);
            }
            if (moveToX < moveFromX) {
                angle = -angle;
            }
            rigidbody.rotation = Quaternion.Euler(0, angle, 0);

            transform.position = new Vector3(x, transform.position.y, transform.position.z);

            yield return null;
        }

        // Leaves the car facing straight ahead whether the slide finished or a crash cut it short.
        rigidbody.rotation = Quaternion.identity;

        moveRoutine = null;
        currentLane = targetLane;
        movingDirection = Direction.NONE;

        // A direction queued during the slide runs at once, starting from the lane just committed.
        if (queuedMove != Direction.NONE) {
            MoveTo(queuedMove);
            queuedMove = Direction.NONE;
        }
    }

    /// <summary>
    /// Steps the controller one lane. SetControllerPosition ignores results outside 0 to 5.
    /// </summary>
    public void SwipeEvent(Direction direction) {
        // Two kinds of swiping behaviors, fast touches, and slow swipes.
        if (direction == Direction.RIGHT) {
            SetControllerPosition(currentControllerLane + 1);
        } else if (direction == Direction.LEFT) {
            SetControllerPosition(currentControllerLane - 1);
        }
    }

    public void TouchEvent(Direction direction, TouchPhase phase) {
        bool began = phase == TouchPhase.Began;
        if (direction == Direction.RIGHT) {
            // Give users a tenth of a second to release and just do a fast swipe to increment lanes.
            if (began) {
                lastHoldCheck = Time.time + 0.1f;
            } else {
                lastHoldCheck = Time.time;
            }

            int closestLane = GetClosestLaneToCarPosition();
            Direction currentDirection = GetCurrentDirection();

            // Snap while heading right or standing still: one lane right if the controller is
            // below 5 and stays within 2 lanes of the car. For example, controller 3 with the car
            // nearest 2 moves to 4, but controller 4 with the car nearest 2 would reach 5, three
            // lanes ahead, and is refused.
            if (began) { // This is a "snap", move over a lane if we aren't already moving over a lane.
                if (currentDirection == Direction.RIGHT || currentDirection == Direction.NONE) {
                    if (currentControllerLane < 5 &&
                        Math.Abs((currentControllerLane + 1) - closestLane) < 3) { // Don't let it go too far ahead of the actual car location.
                        SetControllerPosition(currentControllerLane + 1);
                    }
                } else if (GetCurrentDirection() == Direction.LEFT) {
                    // Reversal while the car is still heading left: the controller returns to the
                    // lane the car is nearest, allowed only when that lane is 3 or less.
                    if (closestLane + 1 < 5) {
                        SetControllerPosition(closestLane);
                    }
                }
            } else { // This is a swipe, need to queue up next lane switch because we won't reach halfway distance until later
                // Held touch: another lane is added only once the car is within 0.375 of the
                // controller lane, so holding chains lane changes one at a time.
                float distanceToCurrentLane = GetDistanceToTargetLane();

                if (distanceToCurrentLane < 0.375f) {
                    SetControllerPosition(currentControllerLane + 1);
                }
            }
        } else if (direction == Direction.LEFT) {
            if (began) {
                lastHoldCheck = Time.time + 0.1f;
            } else {
                lastHoldCheck = Time.time;
            }

            int closestLane = GetClosestLaneToCarPosition();
            Direction currentDirection = GetCurrentDirection();

            // Mirror of the right branch, with a floor of lane 0 and reversal allowed only when
            // the nearest lane is 2 or more.
            if (began) {
                if (currentDirection == Direction.LEFT || currentDirection == Direction.NONE) {
                    if (currentControllerLane > 0 &&
                        Math.Abs((currentControllerLane - 1) - closestLane) < 3) { // Don't let it go too far ahead of the actual car location.
                        SetControllerPosition(currentControllerLane - 1);
                    }
                } else if (GetCurrentDirection() == Direction.RIGHT) {
                    if (closestLane - 1 > 0) {
                        SetControllerPosition(closestLane);
                    }
                }
            } else {
                float distanceToCurrentLane = GetDistanceToTargetLane();

                if (distanceToCurrentLane < 0.375f) {
                    SetControllerPosition(currentControllerLane - 1);
                }
            }
        }
    }

    /// <summary>
    /// Out-of-range lanes are ignored entirely, including the skid timing. The x set here lasts
    /// only until the next FixedUpdate, where AdjustSteering recomputes the controller position
    /// from currentControllerLane.
    /// </summary>
    private void SetControllerPosition(int laneNum) {
        if (laneNum > -1 && laneNum < 6) {
            currentControllerLane = laneNum;
            playerControllerRigidBody.position = new Vector3(Constants.GetXPositionForLane(currentControllerLane), playerControllerRigidBody.position.y, playerControllerRigidBody.position.z);

            float time = Time.time;
            // Two accepted moves less than 0.425 s apart skid. For example, moves at 10.0 s and
            // 10.3 s start a skid, while 10.0 s and 10.5 s do not.
            if (time - lastMoveTime < 0.425f) {
                StartSkid();
            }

            lastMoveTime = time;
        }

    }

    /// <summary>
    /// Lead correction against overshoot. It projects the car 0.5 s ahead at its lateral speed. If
    /// that projection crosses the controller lane from the car's side, the controller is set back
    /// toward the car by the overshoot, scaled by closeness, mass and spring. Beyond 0.5 m from the
    /// lane no correction applies.
    /// </summary>
    void AdjustSteering() {
        float futureTime = 0.5f; // 0.5 second in the future
        float maxControlDistance = 0.5f; // Beyond this many meters away no lead correction is applied

        float carX = rigidbody.position.x;
        float controllerDestX = Constants.GetXPositionForLane(currentControllerLane);
        float dxDiff = controllerDestX - carX;

        float velocityX = rigidbody.velocity.x;

        float distanceDest = Mathf.Abs(dxDiff);
        float proportional;
        if (distanceDest > maxControlDistance) {
            proportional = 0;
        }
        else {
            // Closeness weight: 1 at the lane and 0 at 0.5 m. For example, 0.25 m away gives
            // sqrt(0.5), about 0.71.
            proportional = Mathf.Sqrt((maxControlDistance - distanceDest) / maxControlDistance);
        }

        float leadX = carX + velocityX * futureTime;

        float offset = 0f;
        if (carX < controllerDestX && leadX > controllerDestX) { // going towards lane and will overshoot in future
            float overshoot = leadX - controllerDestX;
            // Mass is measured against 1000/3 and spring against 25000. For example, overshoot
            // 0.4, weight 0.71, mass 1000/3 and spring 25000 give an offset of about -0.28.
            offset = -overshoot * proportional * rigidbody.mass / (1000 / 3f) / (playerControllerSpringJoint.spring / 25000);
        }
        else if (carX > controllerDestX && leadX < controllerDestX) { // going towards lane and will overshoot in future
            float overshoot = controllerDestX - leadX;
            offset = overshoot * proportional * rigidbody.mass / (1000 / 3f) / (playerControllerSpringJoint.spring / 25000);
        }

        playerControllerRigidBody.position = new Vector3(controllerDestX + offset, playerControllerRigidBody.position.y, playerControllerRigidBody.position.z);
    }

    /// <summary>
    /// Places the controller from a projected stopping point. The factor x is 1 when the velocity
    /// change points away from the lane, otherwise the size of the change, and it takes the sign of
    /// the lateral velocity. The projection is position + (0.5·x·vx² + vx)/60. For example, vx 3
    /// with x 1 lands 0.125 ahead. The error, clamped to ±50, is scaled by sqrt(1 - distance),
    /// which is zero beyond 1 unit.
    /// </summary>
    void UpdateSteering() {
        float x = rigidbody.velocity.x - lastVelocity.x;

        float controllerDestX = Constants.GetXPositionForLane(currentControllerLane);
        float dxDiff = controllerDestX - rigidbody.position.x;
        if (x < 0 && dxDiff < 0) {
            x = 1;
        }
        else if (x > 0 && dxDiff > 0) {
            x = -1;
        }

        float distanceDest = Mathf.Abs(dxDiff);
        float proportional;
        if (distanceDest > 1) {
            proportional = 0;
        }
        else {
            proportional = Mathf.Sqrt((1 - distanceDest));
        }

        x = Mathf.Abs(x);

        if (rigidbody.velocity.x < 0) {
            x = x * -1;
        }

        var sum = 0.5f * x * rigidbody.velocity.x * rigidbody.velocity.x + rigidbody.velocity.x;

        float st = sum / 60f + rigidbody.position.x; // final position turning in half a second

        float diff = controllerDestX - st;

        if (diff > 50) {
            diff = 50;
        }
        else if (diff < -50) {
            diff = -50;
        }

        playerControllerRigidBody.position = new Vector3(controllerDestX + diff * proportional, playerControllerRigidBody.position.y, playerControllerRigidBody.position.z);
    }

    /// <summary>
    /// Within 0.1 of the controller lane, spring and damper sit at their maxima. Farther out the
    /// damper falls linearly to 0 at 0.75: for example, 0.375 away halves it. The spring lerps
    /// toward normalSpring, which Start makes equal to maxSpring, so it stays constant.
    /// </summary>
    void UpdatePlayerControllerSpringDamping() {
        float distanceToTargetLane = Mathf.Abs(Constants.GetXPositionForLane(currentControllerLane) - rigidbody.position.x);

        if (distanceToTargetLane < 0.1f) {
            playerControllerSpringJoint.damper = maxDamping;
            playerControllerSpringJoint.spring = maxSpring;
        }
        else {
            float springC = Mathf.Lerp(maxDamping, 0, distanceToTargetLane / .75f);
            playerControllerSpringJoint.damper = springC;

            float springCS = Mathf.Lerp(maxSpring, normalSpring, distanceToTargetLane / .75f);
            playerControllerSpringJoint.spring = springCS;
        }
    }

    int GetClosestLaneToCarPosition() {
        return Constants.GetClosestLaneForPosition(rigidbody.position.x);
    }

    /// <summary>
    /// Distance from the car to the controller's lane, not to the scripted targetLane.
    /// </summary>
    float GetDistanceToTargetLane() {
        return Mathf.Abs(Constants.GetXPositionForLane(currentControllerLane) - rigidbody.position.x);
    }

    /// <summary>
    /// Repeating the current direction does nothing. Reversing mid-slide targets currentLane, the
    /// lane the slide started from, because it is only committed when Move ends. Otherwise the
    /// target is one lane over. NONE or an out-of-range lane returns without changing state. The
    /// new slide starts from the car's current x.
    /// </summary>
    void MoveTo(Direction direction) {
        if (movingDirection == direction) return;

        int toLane = -1;

        if (direction == Direction.LEFT) {
            if (movingDirection == Direction.RIGHT) {
                toLane = currentLane;
            }
            else {
                toLane = currentLane - 1;
            }
        }
        else if (direction == Direction.RIGHT) {
            if (movingDirection == Direction.LEFT) {
                toLane = currentLane;
            }
            else {
                toLane = currentLane + 1;
            }
        }

        if (toLane < 0 || toLane >= 6)
            return;

        targetLane = toLane;

        if (moveRoutine != null) {
            StopCoroutine(moveRoutine);
        }

        movingDirection = direction;
        moveRoutine = Move(targetLane);
        StartCoroutine(moveRoutine);
    }

    public bool IsMoving() {
        return movingDirection != Direction.NONE;
    }

    /// <summary>
    /// Each call pushes skidStartTime forward even during a skid, extending it. Only the first call
    /// spawns a mark and starts the squeal and particles.
    /// </summary>
    private void StartSkid() {
        skidStartTime = Time.time;

        if (!skidding && !crashed) {
            squealMode = SQUEAL_ON;
            squeal.Play();
            currentSkid = Instantiate(skidPrefab);
            oldSkids.AddLast(currentSkid);
            skidding = true;

            if (skidParticles != null) skidParticles.Play();
        }
    }

    /// <summary>
    /// First applies a stop flagged by the looper's callback. Then it ends the current skid once
    /// 0.25 s pass without another StartSkid, stopping the mark so FixedUpdate can later prune it.
    /// </summary>
    void CheckSkid() {
        if (squealMode == SQUEAL_STOP) {
            squeal.Stop();
            squealMode = SQUEAL_OFF;
            if (skidParticles != null) skidParticles.Stop();
        }

        if (skidding && currentSkid != null && (Time.time - skidStartTime) > 0.25f) {
            squeal.Stop();
            squealMode = SQUEAL_OFF;
            SkidController skidController = currentSkid.GetComponent<SkidController>();
            skidController.Stop();
            currentSkid = null;
            skidding = false;

            if (skidParticles != null) skidParticles.Stop();
        }
    }

    /// <summary>
    /// This is the entry point for the squeal audio file looping so we can know when to stop the looping, but ignore the pause of the loop point.
    /// </summary>
    public void StopCallback() {
        // Only records the request. The actual stop happens in CheckSkid during the physics step.
        squealMode = SQUEAL_STOP;
    }

    /// <summary>
    /// Depth-first over every descendant: layer 0 everywhere, and gravity on for each Rigidbody
    /// found.
    /// </summary>
    public static void SetAllDefaultRecursive(Transform startTrans) {
        startTrans.gameObject.layer = 0;
        Rigidbody body = startTrans.gameObject.GetComponent<Rigidbody>();
        if (body != null) {
            body.useGravity = true;
        }
        if (startTrans.childCount > 0) {
            foreach (Transform child in startTrans) {
                SetAllDefaultRecursive(child);
            }
        }
    }

    public static void LockRotationRecursive(Transform startTrans, bool lockRotation) {
        Rigidbody body = startTrans.gameObject.GetComponent<Rigidbody>();
        if (body != null) {
            body.freezeRotation = lockRotation;
        }
        if (startTrans.childCount > 0) {
            foreach (Transform child in startTrans) {
                LockRotationRecursive(child, lockRotation);
            }
        }
    }

    /// <summary>
    /// GetComponentsInChildren already covers the object and its active descendants, so there is no
    /// recursion. Assigning constraints replaces them wholesale, so unlocking also clears any
    /// rotation freeze.
    /// </summary>
    public static void LockPositionRecursive(Transform startTrans, bool lockPosition) {
        Rigidbody[] bodies = startTrans.gameObject.GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody body in bodies) {
            if (lockPosition) {
                body.constraints = RigidbodyConstraints.FreezePosition;
            } else {
                body.constraints = RigidbodyConstraints.None;
            }
        }
    }

    /// <summary>
    /// Gives every FixedJoint found on the object and its active descendants a finite break force
    /// and torque of 10000.
    /// </summary>
    public static void PrepareVehicleForCrash(GameObject parent) {
        FixedJoint[] joints = parent.GetComponentsInChildren<FixedJoint>();
        foreach (FixedJoint joint in joints) {
            joint.breakForce = 10000f;
            joint.breakTorque = 10000f;
        }
    }

    /// <summary>
    /// Recursive cargo setup. With enable false, box colliders are off, layer 10 is used and joints
    /// get the given force. With enable true, colliders are on, layer 11 is used and the same force
    /// applies, except pieces flagged alwaysBreakOnCollision, which get 1. Objects without a box
    /// collider end on layer 0.
    /// </summary>
    public static void ConfigureStuffOnVehicle(Transform startTrans, bool enable, float jointBreakforce) {
        startTrans.gameObject.layer = 0;
        FixedJoint joint = startTrans.gameObject.GetComponent<FixedJoint>();
        if (joint != null) {
            JointBreakScript breakScript = startTrans.gameObject.GetComponent<JointBreakScript>();
            if (breakScript != null && breakScript.alwaysBreakOnCollision && enable) {
                joint.breakForce = 1f;
                joint.breakTorque = 1f;
            } else {
                joint.breakForce = jointBreakforce;
                joint.breakTorque = jointBreakforce;
            }
        }

        BoxCollider boxCollider = startTrans.gameObject.GetComponent<BoxCollider>();
        if (boxCollider != null) {
            boxCollider.enabled = enable;
            if (enable) {
                startTrans.gameObject.layer = 11;
            } else {
                startTrans.gameObject.layer = 10;
            }
        }

        if (startTrans.childCount > 0) {
            foreach (Transform child in startTrans) {
                ConfigureStuffOnVehicle(child, enable, jointBreakforce);
            }
        }
    }

    public static void CrashJoint(HingeJoint joint, bool canBreak) {
        if (canBreak) {
            joint.breakForce = 100000f;
            joint.breakTorque = 100000f;
        }
    }

    /// <summary>
    /// Returns only the object's own Rigidbody mass and ignores its children.
    /// </summary>
    public static float GetTotalMassTest(GameObject parent) {
        return parent.GetComponent<Rigidbody>().mass;
    }

    /// <summary>
    /// Sums masses over the whole hierarchy, with objects lacking a Rigidbody adding 0. For
    /// example, a root of 300 with two children of 50 gives 400.
    /// </summary>
    public static float GetTotalMass(GameObject parent) {
        Rigidbody body = parent.GetComponent<Rigidbody>();
        float total = 0f;
        if (body != null) {
            total += body.mass;
        }
        int childCount = parent.transform.childCount;
        for (int i = 0; i < childCount; i++) {
            GameObject child = parent.transform.GetChild(i).gameObject;
            total += GetTotalMass(child);
        }
        return total;
    }

    /// <summary>
    /// Scales every body's mass, but any child named Person is skipped together with its whole
    /// subtree, so those keep their masses. The root's own name is not checked.
    /// </summary>
    public static void ScaleAllMasses(GameObject parent, float factor) {
        Rigidbody body = parent.GetComponent<Rigidbody>();
        if (body != null) {
            body.mass *= factor;
        }
        int childCount = parent.transform.childCount;
        for (int i = 0; i < childCount; i++) {
            GameObject child = parent.transform.GetChild(i).gameObject;
            if (!child.name.Equals("Person")) {
                ScaleAllMasses(child, factor);
            }
        }
    }

    /**
     * Switch which mesh we're uisng
     */
    public void SetPlayerCar(int carPrefabIndex) {
        // Turns this object into the chosen vehicle. It spawns the prefab, copies mesh, material,
        // mass, colliders and audio, moves up to ten children under this object, and re-links
        // joints to this body. It then takes the tuning values and destroys the spawned shell.
        GameObject newCarPrefab = Constants.carPrefabs[carPrefabIndex];
        GameObject newCar = Instantiate(newCarPrefab, transform.position, Quaternion.identity);
        NonPlayerCar newCarNonPlayer = newCar.GetComponent<NonPlayerCar>();

        people = newCarNonPlayer.people;

        transform.localScale = newCar.transform.localScale;

        MeshFilter mf = GetComponent<MeshFilter>();
        mf.mesh = newCar.GetComponent<MeshFilter>().mesh;

        MeshRenderer mr = GetComponent<MeshRenderer>();
        mr.material = newCar.GetComponent<MeshRenderer>().material;

        // This mass is thirded later by ScaleAllMasses, together with every moved child.
        rigidbody.mass = newCar.GetComponent<Rigidbody>().mass;

        if (newCarNonPlayer.centerOfMass != Vector3.zero) { // Don't change zero because default center of mass is zero which is wrong.
            rigidbody.centerOfMass = newCarNonPlayer.centerOfMass;
        }


        // Remove the existing box colliders completely
        BoxCollider[] colliders = GetComponents<BoxCollider>();
        // Destroy is deferred to the end of the frame, so the old colliders still exist alongside
        // the copies until then.
        foreach (BoxCollider collider in colliders) {
            Destroy(collider);
        }

        // Copy all box colliders from the other object here to give it what it needs to collision detect correctly
        // (Shouldn't have multiple colliders on the same object, that is really weird design)
        BoxCollider[] newColliders = newCar.GetComponents<BoxCollider>();
        foreach (BoxCollider collider in newColliders) {
            var newCollider = gameObject.AddComponent<BoxCollider>();
            newCollider.center = collider.center;
            newCollider.size = collider.size;
            newCollider.isTrigger = collider.isTrigger;
        }

        // Go through the car off the bat, fix stuff so it doesn't shake
        int limit = 10; // 10 iterations
        int i = 0;

        // Because Destroy is deferred, childCount does not shrink during this loop and every old
        // child is destroyed.
        for (; i < transform.childCount; i++) {
            Destroy(transform.GetChild(i).gameObject);
        }
        i = 0; // need it defined for next loop too

        // Child 0 is always taken because reparenting removes it from newCar. Children beyond ten
        // stay on newCar and are destroyed along with it.
        while (newCar.transform.childCount > 0 && i < limit) {
            // Loop only 10 times, or until there are no children left on the car transform
            Transform moving = newCar.transform.GetChild(0);
            moving.parent = transform;
            i = i + 1;
        }

        frontLeft = newCarNonPlayer.frontLeft;
        frontRight = newCarNonPlayer.frontRight;

        makeHingeBreakable = newCarNonPlayer.makeHingeBreakable;
        stuffOnTruckParent = newCarNonPlayer.stuffOnTruckParent;

        if (newCarNonPlayer.trailerConnector != null) {
            trailerConnector = newCarNonPlayer.trailerConnector;
            hingeLimitAngle = newCarNonPlayer.hingeLimitAngle;
            // The trailer hinge is reattached to this car's body so the trailer follows it.
            newCarNonPlayer.trailerConnector.connectedBody = rigidbody;
        }

        // Masses are thirded except in Person subtrees, and the resulting total feeds the spring
        // formula below.
        ScaleAllMasses(gameObject, 1f / 3f);
        float total = GetTotalMass(gameObject);
        Debug.Log("Total mass=" + total);

        // Spring grows with total mass and handling. For example, base 25000, total 500 and
        // handling 1 give 3·25000·500/1000 = 37500.
        playerControllerSpringJoint.spring = 3 * playerControllerSpringJoint.spring * total / 1000 * newCarNonPlayer.handling;
        playerControllerSpringJoint.damper = newCarNonPlayer.damping;

        velocity = 30 * newCarNonPlayer.velocity;

        if (newCarNonPlayer.bike) {
            skidPrefab = bikeSkidPrefab;
        }

        if (newCarNonPlayer.cameraAdjust != 0) {
            cameraController.AdjustCamera(newCarNonPlayer.cameraAdjust);
        }

        // Set car lean accodring to the width of the vehicle, thinner = more lean
        float length = newCarNonPlayer.GetComponent<Renderer>().bounds.size.z;
        float width = newCarNonPlayer.GetComponent<Renderer>().bounds.size.x;

        // Math to find angle based on lane width!
        double ld = 1.6f;
        double distance = length;
        double angle = Math.PI / 3;

        // turnAngle is asin(2·1.6·sin 60° / length) in degrees, capped at 60 when the ratio
        // exceeds 1. For example, length 5 gives asin(0.554), about 33.7°, and any length below
        // about 2.77 gives 60.
        double first = 2 * ld * Math.Sin(angle) / distance;
        if (first > 1) turnAngle = 60;
        else turnAngle = (float)(Math.Asin(first) * 180 / Math.PI);

        // 90 degress for width 1, more for wider? needs to be best guess, max if width is 0.
        wobbleAngle = 90f / width / width * newCarNonPlayer.leanFactor;
        wobbleAngle = (wobbleAngle + 90f) / 2; // max wobble angle is 90 for width 1, average it out so it's minimum of 45 now

        releaseDelay = newCarNonPlayer.peopleReleaseDelay;

        // Copies go on a child object and take only clip, loop and playOnAwake. The play-on-awake
        // ones become the sounds faded in at game start.
        GameObject audioHolder = new GameObject("Audio Holder");
        audioHolder.transform.parent = gameObject.transform;

        // copy audio sources
        AudioSource[] sourceArr = newCar.GetComponents<AudioSource>();

        foreach (AudioSource source in sourceArr) {
            var newSource = audioHolder.AddComponent<AudioSource>();
            newSource.clip = source.clip;
            newSource.loop = source.loop;
            newSource.playOnAwake = source.playOnAwake;

            if (newSource.playOnAwake) {
                carSounds.Add(newSource);
            }
        }

        // The interior object's ConfigurableJoint is attached to this car's body.
        if (newCarNonPlayer.insideCarObject != null) {
            newCarNonPlayer.insideCarObject.GetComponent<ConfigurableJoint>().connectedBody = gameObject.GetComponent<Rigidbody>();
        }

        Rigidbody thisRigidbody = gameObject.GetComponent<Rigidbody>();
        // Any FixedJoint in the tree with no body, or tied to the shell about to be destroyed, is
        // pointed at this car's body.
        Constants.ApplyToTree(gameObject, delegate (GameObject obj) {
            FixedJoint fj = obj.GetComponent<FixedJoint>();
            if (fj != null) {
                if (fj.connectedBody == null || (fj.connectedBody.gameObject == newCar)) {
                    fj.connectedBody = thisRigidbody;
                }
            }
        }, null);

        skidParticles = newCarNonPlayer.skidParticles;

        // Coin tags inside the vehicle become Debris so those parts no longer match the Coin check
        // in OnTriggerEnter.
        Constants.ApplyToTree(gameObject, delegate (GameObject obj) {
            if (obj.tag.Equals("Coin")) {
                obj.tag = "Debris";
            }
        }, null);

        HidePeopleObjects();

        Destroy(newCar);
    }

    /// <summary>
    /// Rather than just setting the velocity once and boom we just completely made it so our input means nothing for movement,
    /// find all the rigidbodies and slowly (30 frames worth) ramp up the velocity to the desired velocity to make it smooth.
    /// </summary>
    private IEnumerator SetVelocity(Vector3 velocity) {
        // Bodies are collected once, and the null check skips any destroyed since. Frame i sets z
        // to i/30 of the target: for example, at frame 10 of 30 with velocity 30, z speed is 10.
        Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();

        for (int i = 1; i <= 30; i++) { // 30 frames, each contributing a part of the rigidbody velocity
            yield return null;
            Vector3 vel = (i / 30.0f) * velocity;

            foreach (Rigidbody body in bodies) {
                if (body != null) {
                    body.velocity = new Vector3(body.velocity.x, body.velocity.y, vel.z);
                }
            }
        }
    }

    /// <summary>
    /// Each car sound starts at volume 0 and fades in. Video and GIF capture then begin together.
    /// </summary>
    public void OnGameStart() {
        foreach (AudioSource source in carSounds) {
            source.volume = 0;
            StartCoroutine(MainGame.FadeInAudio(source, 2, 0.15f));
            source.Play();
        }

        print("AndroidVideoEnc Game start, starting video");
        StartVideoRecording();
        StartRecord();
    }

    /// <summary>
    /// Ends a live session without saving. DISCARDING_NO_RESTART stops HandleSessionDiscard from
    /// starting a new one.
    /// </summary>
    public void OnGameAboutToRestart() {
        if (IsVideoRecording()) {
            print("Video still recording when game about to restart, discarding video and stopping.");
            StopVideoRecording(iVidCapPro.VideoDisposition.Discard_Video);
            currentVideoState = VideoState.DISCARDING_NO_RESTART;
        }
    }

    /// <summary>
    /// Captures GIF frames from the main camera over the full screen rect at 256 by 256. The two
    /// frame callbacks are empty.
    /// </summary>
    public void StartRecord() {
        print("STARTING RECORD");

        GifMaker.GifRecordOptions recordOptions = new GifMaker.GifRecordOptions(
            Camera.main,
            0.1f,
            new Rect(0, 0, Screen.width, Screen.height),
            256,
            256,
            true,
            4,
            OnStartFrameCapture,
            OnEndFrameCapture
            );
        GifMaker.StartRecord(recordOptions);
    }

    private void StartVideoRecording() {
        print("Starting video recording.");
        // Width is fixed at 360 and height keeps the screen aspect. For example, a 1080 by 1920
        // screen gives 640.
        float height = 360.0f / Screen.width * Screen.height;
        videoRecorder.BeginRecordingSession("RoadTrip", 360, Mathf.CeilToInt(height), 30f, iVidCapPro.CaptureAudio.Audio, iVidCapPro.CaptureFramerateLock.Unlocked);
        videoRecorder.SetDebug(true);
        currentVideoState = VideoState.RECORDING;
        videoRecordingStartTime = Time.time;

        // Check if we didn't crash before 10 secs and restart
        StartCoroutine(CheckVideoRestart());
    }

    /// <summary>
    /// If the car is still uncrashed and recording after 10 s, the session is thrown away.
    /// HandleSessionDiscard then sees DISCARDING_FOR_RESTART and starts a fresh session with its
    /// own check, repeating every 10 s until a crash.
    /// </summary>
    public IEnumerator CheckVideoRestart() {
        yield return new WaitForSeconds(VIDEO_DISCARD_TIME_CHECK);

        if (!crashed && IsVideoRecording()) {
            print("Haven't crashed yet, restarting video recording.");
            StopVideoRecording(iVidCapPro.VideoDisposition.Discard_Video);
            currentVideoState = VideoState.DISCARDING_FOR_RESTART;
        }
        else {
            print("Crashed, not restarting video recording.");
        }
    }

    /// <summary>
    /// If the video is still recording after we capture part of it for our replay that is OK, just cut it off at a certain length so we don't have huge replay videos.
    /// </summary>
    private IEnumerator CheckVideoMaxLength() {
        // Once more than 25 s have passed the remainder is negative, and the check runs without
        // any further delay.
        float timeRemainingMax = VIDEO_MAX_LENGTH_SEC - (Time.time - videoRecordingStartTime);
        print("Waiting for " + timeRemainingMax + " seconds before checking if video is done to limit length.");
        yield return new WaitForSeconds(timeRemainingMax);

        if (IsVideoRecording()) {
            print("Video hit max duration, stoping record and saving video.");
            // This saving state stops HandleSessionComplete from opening the replay, so a
            // length-capped save only leaves the file for sharing.
            currentVideoState = VideoState.SAVING_BECAUSE_MAX_LENGTH;
            StopVideoRecording(iVidCapPro.VideoDisposition.Save_Video_To_Documents);
        }
    }

    private void StopVideoRecording(iVidCapPro.VideoDisposition action) {
        int dontCare;
        videoRecorder.EndRecordingSession(action, out dontCare);
    }

    /// <summary>
    /// Invoked by name from TriggerGifRecording and FinishGifRecording, so renaming it breaks those
    /// calls. Textures are only requested after a crash while the video is still live.
    /// </summary>
    public void StopRecord() {
        print("STOPPING RECORD");
        GifMaker.StopRecord();

        if (crashed) {
            if (IsVideoRecording()) {
                GifMaker.GetTextures();
            }
        }
    }


    /// <summary>
    /// Opens the replay after a crash. With no finished file and a live session, it saves the
    /// session and marks SAVING_TO_SHARE so HandleSessionComplete opens the replay, showing a busy
    /// dialog on Android. In the editor it opens the replay directly. In every other case the
    /// replay opens at once.
    /// </summary>
    public void SaveGif() {
        if (crashed) {
            print("SAVING GIF");

            if (videoCompleteFilename == null && IsVideoRecording()) {
                print("Video not rendered yet, stopping record and rendering.");

                if (iVidCapPro.isOnAndroid()) {
                    AndroidJavaClass videoEncoderClass = new AndroidJavaClass(ANDROID_VIDEO_ENCODER_CLASS);
                    videoEncoderClass.CallStatic("showBusyDialog", null, "Loading replay...");
                }

                currentVideoState = VideoState.SAVING_TO_SHARE;
                StopVideoRecording(iVidCapPro.VideoDisposition.Save_Video_To_Documents);

                if (Application.isEditor) {
                    ShowVideoReplayUI();
                }
            }
            else {
                ShowVideoReplayUI();
            }
        }
        else {
            print("Not saving gif because we didn't end up crashing.");
        }
    }

    /// <summary>
    /// Waits one frame, then encodes the captured frames to gifFilePath. OnSaveComplete runs when
    /// the encode finishes.
    /// </summary>
    private IEnumerator SaveGifCoroutine() {
        yield return null;
        GifMaker.GifEncodeOptions encodeOptions = new GifMaker.GifEncodeOptions(gifFilePath, 0, .5f, .1f, OnSaveComplete);
        GifMaker.SaveGif(encodeOptions);
    }

    public void ShareGif() {
        SaveGif();

        Stats.ReplayShow();
    }

    /// <summary>
    /// Builds the share text: generic with no named vehicle, otherwise a score sentence, replaced
    /// by a high-score sentence when one was set. The GIF bytes are read and shared only outside
    /// the editor.
    /// </summary>
    private void OnSaveComplete() {
        print("Gif saved - " + gifFilePath);
        MobileNative.HideLoading();

        string message = "Oops I crashed #roadtrip";
        if (crashedIntoCarName != null) {
            message = "My Road Trip was going great for " + mainGameObject.GetScore() + " miles then I hit a " + crashedIntoCarName + ". #roadtrip";
            if (mainGameObject.DidSetHighScore()) {
                message = "I had my longest Road Trip ever of " + mainGameObject.GetScore() + " miles then hit a " + crashedIntoCarName + ". #roadtrip";
            }
        }
        print("Share message: " + message);

        if (!Application.isEditor) {
            byte[] gifBytes = File.ReadAllBytes(gifFilePath);
            MobileNative.ShareImageBytes(gifBytes, message);
        }
    }

    private void OnEndFrameCapture() {

    }

    private void OnStartFrameCapture() {

    }

    /// <summary>
    /// Records a clip of about 4 s before StopRecord is invoked by name.
    /// </summary>
    public void TriggerGifRecording() {
        StartRecord();

        Invoke("StopRecord", 4f);
    }

    public void FinishGifRecording() {
        Invoke("StopRecord", 3);
    }

    public override bool IsCrashed() {
        return crashed;
    }

    void OnDestroy() {
        // For some reason player.mesh somehow is the model of the truck sometimes if you press restart while playing, probably because player car is destroyed?
        // Instead we can clear like this.
        Constants.ClearPlayer();

        // Make sure video recording is stopped
        if (IsVideoRecording()) {
            print("Video still recording when OnDestroy called, discarding video and stopping.");
            // The state change keeps HandleSessionDiscard from restarting the recording.
            StopVideoRecording(iVidCapPro.VideoDisposition.Discard_Video);
            currentVideoState = VideoState.DISCARDING_NO_RESTART;
        }
    }

    IEnumerator OnApplicationPause(bool pauseStatus) {
        print("Application Paused: " + pauseStatus + " maingame=" + mainGame);

        // Pausing throws away a live session without restart and closes the GIF preview after a
        // crash. Resuming mid-game, before a crash and with no live session, starts a new session
        // one frame later.
        if (pauseStatus && IsVideoRecording()) {
            currentVideoState = VideoState.DISCARDING_NO_RESTART;
            StopVideoRecording(iVidCapPro.VideoDisposition.Discard_Video);

            if (crashed) {
                gifPreview.StopPreviewAndHideUI();
            }
        } else if (!pauseStatus && !crashed && !IsVideoRecording() && mainGame != null && !mainGame.showingTitle) { // Resume if not in the middle of a game
            print("AndroidVideoEnc unpause, starting video");

            // Need to wait a frame, otherwise the app can crash
            yield return new WaitForEndOfFrame();
            StartVideoRecording();
        }
    }

    /// <summary>
    /// Records the platform's output path, which stays unchanged on other platforms, and hides the
    /// Android busy dialog. currentVideoState keeps its saving value, so IsVideoRecording reads
    /// false from here on.
    /// </summary>
    public void HandleSessionComplete() {
        print("Video session complete, crashed: " + crashed);
        if (iVidCapPro.isOniOS()) {
            videoCompleteFilename = Path.Combine(GetDocumentsPath(), "RoadTrip.mov");
        } else if (iVidCapPro.isOnAndroid()) {
            videoCompleteFilename = "/data/data/com.sollaza.roadtrip/files/RoadTrip.mp4";
        }
        print("Sharing video file at " + videoCompleteFilename);

        if (iVidCapPro.isOnAndroid()) {
            AndroidJavaClass videoEncoderClass = new AndroidJavaClass(ANDROID_VIDEO_ENCODER_CLASS);
            videoEncoderClass.CallStatic("hideBusyDialog");
        }

        // Show video replay if user easked for it
        if (currentVideoState == VideoState.SAVING_TO_SHARE) {
            ShowVideoReplayUI();
        }
    }

    /// <summary>
    /// Unloads any previous clip, then loads the saved file as a file URI, or a test clip in the
    /// editor, and plays it.
    /// </summary>
    private void PlayVideoReplay() {
        mediaPlayerCtrl.UnLoad();

        if (Application.isEditor) {
            print("In editor, showing placeholder video for replay.");
            mediaPlayerCtrl.Load("test_replay_video.mov");
        } else {
            print("Video replay exists: " + File.Exists(videoCompleteFilename));
            string uri = "file://" + videoCompleteFilename;
            print("Trying to play replay video at " + uri);
            mediaPlayerCtrl.Load(uri);
        }

        mediaPlayerCtrl.Play();
    }

    /// <summary>
    /// Freezes game physics and audio, then shows the replay surface. The fade-in waits for the
    /// player's first-frame callback so an empty texture does not fade in.
    /// </summary>
    private void ShowVideoReplayUI() {
        mainGame.PausePhysics();
        mainGame.PauseGameAudio();

        replayTexture.SetActive(true);

        PlayVideoReplay();

        // Start hiding the UI elements after we have a first frame that is ready
        mediaPlayerCtrl.OnVideoFirstFrameReady = () => {
            StartCoroutine(FadeReplayUI(true));
        };
    }

    /// <summary>
    /// Starts the fade-out and resumes the game at once. The coroutine finishes hiding the overlay
    /// over the following frames.
    /// </summary>
    private void HideVideoReplayUI() { 
        // Fade out UI elements (the video and the menu buttons) and hide when done
        StartCoroutine(FadeReplayUI(false));

        mainGame.UnPauseGameAudio();
        mainGame.UnPausePhysics();
    }

    /// <summary>
    /// Two phases of 0.35 s each. Showing fades alpha from 0 to 1, enables the buttons, then
    /// brightens colour from black to white. Hiding darkens colour to black, stops playback, hides
    /// the texture and buttons, then fades alpha to 0.
    /// </summary>
    private IEnumerator FadeReplayUI(bool makeVisible) {

        // Fade in texture
        float duration = 0.35f;
        RawImage rawImage = replayTexture.GetComponent<RawImage>();
        Color color = rawImage.color;

        float elapsedTime = 0f;
        bool extraFrameDone = false;
        // Each loop runs one extra frame after elapsed time passes the duration. Lerp clamps t
        // above 1, so that frame writes the exact end value.
        while (elapsedTime < duration || !extraFrameDone) {
            if (elapsedTime > duration) {
                extraFrameDone = true;
            }

            if (makeVisible) {
                float val = Mathf.Lerp(0, 1, elapsedTime / duration);
                color.a = val;
            }
            else {
                float val = Mathf.Lerp(1, 0, elapsedTime / duration);
                color.r = val;
                color.g = val;
                color.b = val;
            }

            rawImage.color = color;
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        if (makeVisible) {

        }
        else {
            mediaPlayerCtrl.Stop();
            replayTexture.SetActive(false);
        }

        // Fade in UI elements
        foreach (GameObject replayButton in replayButtons) {
            replayButton.SetActive(makeVisible);
        }

        elapsedTime = 0f;
        extraFrameDone = false;
        while (elapsedTime < duration || !extraFrameDone) {
            if (elapsedTime > duration) {
                extraFrameDone = true;
            }

            if (makeVisible) {
                float val = Mathf.Lerp(0, 1, elapsedTime / duration);
                color.r = val;
                color.g = val;
                color.b = val;
            }
            else {
                float val = Mathf.Lerp(1, 0, elapsedTime / duration);
                color.a = val;
            }

            rawImage.color = color;
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Only a discard marked DISCARDING_FOR_RESTART starts a new session. Any other discard leaves
    /// recording stopped.
    /// </summary>
    public void HandleSessionDiscard() {
        print("Video session discarded, crashed: " + crashed);

        if (currentVideoState == VideoState.DISCARDING_FOR_RESTART) {
            StartVideoRecording();
        }
    }

    /// <summary>
    /// Uses the same message rules as OnSaveComplete, but shares the video file only on Android
    /// outside the editor.
    /// </summary>
    private void ShareCompletedVideo() {
        string message = "Oops I crashed #roadtrip";
        if(crashedIntoCarName != null) {
            message = "My Road Trip was going great for " + mainGameObject.GetScore() + " miles then I hit a " + crashedIntoCarName + ". #roadtrip";
            if (mainGameObject.DidSetHighScore()) {
                message = "I had my longest Road Trip ever of " + mainGameObject.GetScore() + " miles then hit a " + crashedIntoCarName + ". #roadtrip";
            }
        }
        print("Share message: " + message);

        if (!Application.isEditor) {
            if (iVidCapPro.isOnAndroid()) {
                new NativeShare()
                   .AddFile(videoCompleteFilename, null)
                   .SetText(message)
                   .Share();
            }
        }
    }

    /// <summary>
    /// Reports the error and closes the GIF preview either way. Before a crash it also drops to
    /// NOT_RECORDING so no restart or save follows. After a crash the state is left as it was.
    /// </summary>
    public void HandleSessionError(iVidCapPro.SessionStatusCode errorCode) {
        Stats.GeneralVideoEncodeError(errorCode);

        if (!crashed) {
            print("Video encoding session error, not restarting video");
            currentVideoState = VideoState.NOT_RECORDING;
            gifPreview.StopPreviewAndHideUI();
        }
        else {
            gifPreview.StopPreviewAndHideUI();
        }
    }

    /// <summary>
    /// Unlike HandleSessionError, this drops to NOT_RECORDING whether or not the car has crashed.
    /// </summary>
    public void HandleAndroidEncoderError(string message) {
        Stats.AndroidVideoEncodeError(message);
        print("Android video encoding session error, not restarting video: " + message);
        currentVideoState = VideoState.NOT_RECORDING;
        gifPreview.StopPreviewAndHideUI();
    }

    /// <summary>
    /// Audio streaming into the recording starts only after the encoder reports its first encoded
    /// frame.
    /// </summary>
    public void HandleAndroidEncoderFirstFrameProcessed(string message) {
        print("Android video encoder reports first frame encoded, starting audio.");
        videoRecorder.StartAudioFileStreaming();
    }

    /// <summary>
    /// The iOS player uses persistentDataPath and the macOS editor uses the Personal folder. Every
    /// other platform gets an empty string.
    /// </summary>
    private string GetDocumentsPath() {
        string directoryPath = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            //This is the Application 'Documents' folder on the device
            directoryPath = Application.persistentDataPath;
        }
        else if (Application.platform == RuntimePlatform.OSXEditor) {
            directoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
        return directoryPath;
    }

    /// <summary>
    /// Only RECORDING counts. Discard and save states read as not recording as soon as they are
    /// set, before the recorder confirms.
    /// </summary>
    public bool IsVideoRecording() {
        return currentVideoState == VideoState.RECORDING;
    }

    /// <summary>
    /// Sharing needs a completed file path. Without one, the click does nothing and no stat is
    /// recorded.
    /// </summary>
    public void ClickButtonReplayShare() {
        if (videoCompleteFilename != null) {
            ShareCompletedVideo();
            Stats.ReplayShare();
        }
    }

    public void ClickButtonReplayClose() {
        HideVideoReplayUI();
        Stats.ReplayClose();
    }
}
