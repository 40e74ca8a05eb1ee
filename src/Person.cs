/*
 * Moves a physics figure forward on a random heading once StartWalking is called. Start freezes X
 * and Z rotation and zeroes collider friction, keeping the original values. Each physics step
 * pushes the figure forward only while it is walking and upright (up.y above 0.9). A non-ground
 * hit with relative speed between 1 and 5 picks a new heading, while 5 or more stops walking,
 * unfreezes rotation and restores friction so the body tumbles.
 */
using UnityEngine;

public class Person : MonoBehaviour {

	public bool walking;

	public float walkingSpeed = 1f;

	public float directionAngle;

	private Rigidbody thisRigidBody;

	public Vector3 thisUp;

	private float staticFriction;
	private float dynamicFriction;

	// Use this for initialization
	void Start () {
		thisRigidBody = GetComponent<Rigidbody>();
		thisRigidBody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

		// The saved values let OnCollisionEnter restore friction after a hard hit, while zero
		// friction lets the figure slide as it walks.
		staticFriction = GetComponent<BoxCollider>().material.staticFriction;
		dynamicFriction = GetComponent<BoxCollider>().material.dynamicFriction;

		GetComponent<BoxCollider>().material.staticFriction = 0f;
		GetComponent<BoxCollider>().material.dynamicFriction = 0f;
	}
	
	// Update is called once per frame
	void Update () {

	}

	void FixedUpdate() {

		thisUp = transform.up;

		print ("Person up: " + transform.up + " and walking " + walking);
		if(walking) {
			if(transform.up.y > 0.9f) {
				print ("Person walking");
				// Each step adds an impulse of walkingSpeed × fixedDeltaTime, so speed builds up
				// until friction or collisions stop it.
				thisRigidBody.AddForce(transform.forward * walkingSpeed * Time.fixedDeltaTime, ForceMode.Impulse);
			}
		}
	}

	public void OnCollisionEnter(Collision collision) {
		if(walking && !collision.collider.CompareTag("Ground")) {
			print ("PERSON COLLIDER: " + collision.collider.tag);
			float mag = Vector3.Magnitude(collision.relativeVelocity);
			print ("Person crash mag: " + mag);

			// Impacts of magnitude 1 or less are ignored.
			if(mag > 1f && mag < 5f) {
				print ("Person changing direction.");
				RandomizeDirection();
			} else if(mag >= 5f) {
				print ("Unfreezing person constraints.");
				thisRigidBody.constraints = RigidbodyConstraints.None;

				GetComponent<BoxCollider>().material.staticFriction = staticFriction;
				GetComponent<BoxCollider>().material.dynamicFriction = dynamicFriction;

				walking = false;
			}
		}
	}

	public void StartWalking() {
		walking = true;
		RandomizeDirection();
	}

	private void RandomizeDirection() {
		
		thisRigidBody.isKinematic = true;

		// The int overload excludes 360, so the angle is a whole number from 0 to 359.
		directionAngle = Random.Range(0, 360);
		print ("Rotating person to " + directionAngle);
		// Resetting to identity first makes the heading absolute instead of adding to the previous
		// turn.
		transform.rotation = Quaternion.identity;
		transform.Rotate (0f, directionAngle, 0f);

		thisRigidBody.isKinematic = false;
	}
}
