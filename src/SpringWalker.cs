using UnityEngine;

// Walks a person forward by pushing its Rigidbody while it stands upright, until it falls down.
public class SpringWalker : MonoBehaviour {
	public float walkingSpeed = 1f;

	private bool walking;
	private Rigidbody body;

	void Start() {
		body = GetComponent<Rigidbody>();
	}

	void FixedUpdate() {
		if(walking && transform.up.y > 0.9f) {
			body.AddForce(transform.forward * walkingSpeed * Time.fixedDeltaTime, ForceMode.Impulse);
		}
	}

	public void StartWalking() {
		walking = true;
	}

	public void FellDown() {
		walking = false;
	}
}
