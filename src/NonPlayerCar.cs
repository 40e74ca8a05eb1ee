/*
 * Controls an AI traffic car or a parked prop. Start shrinks it to 95%, tunes its rigidbody, adds
 * a 3D horn and locks rotation. While the car is uncrashed and not a prop, FixedUpdate holds its z
 * velocity at the lane speed, slows it when a short raycast finds something ahead, and honks when
 * a longer ray hits the player. A collision with anything not tagged Ground crashes it once, which
 * frees physics, loosens any trailer hinge and randomizes steering; after that, FixedUpdate only
 * checks whether to release people. Both FixedUpdate and LateUpdate can destroy the car once it is
 * left behind or off the road.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class NonPlayerCar : Car {

	public string carName = "Car Name";
	public float velocity = -10.0f;
	public float frequency = 1.0f;
	public float handling = 1.0f;
	public float damping;
	public float leanFactor = 1.0f;
	public float cameraAdjust = 0.0f;
	public bool bike;
	public bool makeHingeBreakable;
	public float peopleReleaseDelay;

	public Vector3 centerOfMass = Vector3.zero;

	// Configure for cars that tilt on left right movements
	public WheelCollider frontLeft;
	public WheelCollider frontRight;

	public HingeJoint trailerConnector;
	public float hingeLimitAngle = 70.0f;

	public GameObject stuffOnTruckParent;
	public GameObject insideCarObject; // Should necessarily be filled, even for normal cars
	public bool prop;

	private bool crashed = false;
	
	private Rigidbody rigidbody;

	private GameObject player;
	private MainGame mainGame;

	private float carLength;

	private int lane;

	private float lastHonk = -1000f;

	private AudioSource horn;
	
	private void Start() {
		transform.localScale = new Vector3(transform.localScale.x * .95f, transform.localScale.y * .95f, transform.localScale.z * .95f);


		rigidbody = GetComponent<Rigidbody>();
		// releaseDelay is not declared here, so it belongs to the base class Car.
		releaseDelay = peopleReleaseDelay;
		player = Constants.FindPlayer();
		mainGame = Constants.FindMainGame();
		
		// Cuts the prefab mass to a third.
		rigidbody.mass = rigidbody.mass * 1.0f/3.0f;
		rigidbody.velocity = new Vector3(0, 0, velocity);

		rigidbody.drag = 0.4f;
		rigidbody.angularDrag = 0.8f;
		
		if(centerOfMass != Vector3.zero) {
			rigidbody.centerOfMass = centerOfMass;
		}

		// carLength is measured along world z from the root renderer. It sets the ray origins and
		// is passed to GetRoadTransform.
		carLength = GetComponent<Renderer>().bounds.size.z;

		horn = gameObject.AddComponent<AudioSource>();
		horn.spatialBlend = 1f; // 3d sound
		horn.dopplerLevel = 0.1f;

		// Lock rotation of everything
		PlayerCar.LockRotationRecursive(transform, true);

		if(stuffOnTruckParent != null) {
			PlayerCar.ConfigureStuffOnVehicle(stuffOnTruckParent.transform, false, float.PositiveInfinity);
		}

		HidePeopleObjects();
	}

	public float GetCarLength() {
		return carLength;
	}

	private void Update() {

	}

	public void DoCrash() {
		// The crashed flag makes the teardown run once, so later collisions only replay crash
		// sound.
		if(!crashed) {
			crashTime = Time.time;
			crashed = true;

			PlayerCar.SetAllDefaultRecursive(transform);
			PlayerCar.LockRotationRecursive(transform, false);
			PlayerCar.LockPositionRecursive(transform, false);

			if(stuffOnTruckParent != null) {
				PlayerCar.ConfigureStuffOnVehicle(stuffOnTruckParent.transform, true, 1000f);
			}

			if(trailerConnector != null) {
				JointLimits limits = trailerConnector.limits;
				limits.min = -hingeLimitAngle;
				limits.max = hingeLimitAngle;
				trailerConnector.limits = limits;

				PlayerCar.CrashJoint(trailerConnector, makeHingeBreakable);
			}

			if(horn != null) {
				horn.Stop();
			}

			// DoCrash can be reached before Start has cached the rigidbody, so it is looked up
			// again here.
			if(rigidbody == null) {
				rigidbody = GetComponent<Rigidbody>();
			}
			if(rigidbody != null) {
				rigidbody.useGravity = true;
			}

			// Both front wheels get the same random angle in -15..15 degrees, so the wreck veers
			// one way.
			float turnAmount = UnityEngine.Random.Range(-15f, 15f);
			if(frontLeft != null) {
				frontLeft.steerAngle = turnAmount;
			}

			if(frontRight != null) {
				frontRight.steerAngle = turnAmount;
			}
		}
	}

	public void OnCollisionEnter(Collision collision) {
		if(!collision.collider.CompareTag("Ground")) {
			DoCrash();
			Sound.PlayCrash (gameObject, collision.relativeVelocity.magnitude);
		}
	}

	private void FixedUpdate() {

		if(!crashed && !prop) {
			bool somethingInWay = false;

			Vector3 direction = transform.forward;


			// velFix is the distance travelled in one physics step, and the ray reaches 3 units
			// past it. At velocity -30 and a 0.02 s step, that is 0.6 + 3 = 3.6 units.
			float velFix = Mathf.Abs(velocity) * Time.deltaTime;

			float travelDistance = velFix + 3f;

			float zOffset;
			// The ray starts 0.5 up at the car's front or back end along z, chosen by the sign of
			// velocity.
			if(velocity > 0) {
				zOffset = (carLength / 2);
			} else {
				zOffset = -(carLength / 2);
			}

			Vector3 start = transform.position + new Vector3(0.0f, 0.5f, zOffset);

			RaycastHit hit;
			if(Physics.Raycast(start, direction, out hit, travelDistance)) {
				somethingInWay = true;
			}

			// Lookahead distance for honking
			float lookaheadDistance = Mathf.Abs(velocity) * Time.deltaTime * Constants.HORN_LOOKAHEAD_DISTANCES[lane];

			Debug.DrawLine(start, start + direction * lookaheadDistance, Color.cyan);

			RaycastHit rhit;
			// Honks at most once every 5 seconds, and only when the first collider along the
			// lookahead ray is tagged Player.
			if(((Time.time - 5.0f) > lastHonk) && Physics.Raycast(start, direction, out rhit, lookaheadDistance) && rhit.collider.gameObject.CompareTag("Player")) {
				lastHonk = Time.time;

				int honkChoice;
				// Lanes 4 and up use clip 0, lanes 0 and 3 clip 1, and lanes 1 and 2 clip 2.
				if(lane >= 4) {
					honkChoice = 0;
				} else {
					if(lane == 0 || lane == 3) {
						honkChoice = 1;
					} else {
						honkChoice = 2;
					}
				}
						
				horn.clip = mainGame.hornHonks [honkChoice];
				horn.Play();
			}

			// Slow down cars stopped in traffic
			float appliedVelocity = velocity;
			// Only cars faster than -30 are capped when blocked, to a lane-scaled speed. Lane 0
			// gets -30, and lane 2 gets -30 × 1.9 = -57.
			if(somethingInWay && appliedVelocity < -30.0f) {
				appliedVelocity = -30.0f * (1f + (lane * 0.45f));
			}
			rigidbody.velocity = new Vector3(0, 0, appliedVelocity);
		} else if (crashed && people != null && !peopleReleased) {
			CheckPeopleRelease(rigidbody);
		}

		if(player != null) {
			float dz = transform.position.z - player.transform.position.z;
			// -dz > 50 means the car is more than 50 units behind the player along z.
			if(-dz > 50) { // Cull if too far off screen
				Destroy(gameObject);
			}
		}
	}
	
	
	private void LateUpdate() {
		if(player == null) {
			return;
		}

		if(prop) {
			return;
		}
			
		float dz = transform.position.z - player.transform.position.z;
		
		if(!crashed) {
			// Beyond 32 units ahead, the car takes its pitch and height from GetRoadTransform, and
			// a negative x there destroys it. Nearer cars are flattened at height 0.025.
			if(dz > 32) {
				Vector2 info = mainGame.GetRoadTransform(transform.position.z, carLength);
				if(info.x < 0f) {
					Destroy (gameObject);
				} else {
					float angle;
					// Pitch is negated for cars moving toward -z.
					if(rigidbody.velocity.z < 0) {
						angle = -info.x;
					} else {
						angle = info.x;
					}
					transform.rotation = Quaternion.Euler(angle, transform.eulerAngles.y, transform.eulerAngles.z);
					transform.position = new Vector3(transform.position.x, info.y + 0.025f, transform.position.z);
				}
			} else {
				transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, transform.eulerAngles.z);
				transform.position = new Vector3(transform.position.x, 0.025f, transform.position.z);
			}
		}
	}

	public void SetupForLane(int lane, Vector3 playerPosition, bool gameOver) {
		
		this.lane = lane;

		float zPositionOffset;
		// After game over, lanes 3 and up spawn 25 units behind the player; otherwise cars spawn
		// 100 units ahead.
		if(gameOver && (lane >= 3)) {
			zPositionOffset = playerPosition.z - 25;
		} else {
			zPositionOffset = playerPosition.z + 100;
		}
		
		transform.position = new Vector3(Constants.GetXPositionForLane(lane), 0.025f, zPositionOffset);
		
		// lane must be a valid index into the lane arrays, since FixedUpdate also indexes
		// HORN_LOOKAHEAD_DISTANCES with it.
		velocity = Constants.DEFAULT_LANE_VELOCITIES[lane];
	}

	public override bool IsCrashed() {
		return crashed;
	}
}
