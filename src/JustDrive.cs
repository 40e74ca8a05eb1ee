/*
 * Sets its rigidbody moving along world Z at speed once on start, and bursts coins whenever it
 * hits anything tagged Car.
 */
using UnityEngine;

public class JustDrive : MonoBehaviour {
	public float speed;    // Use this for initialization
	private void Start () {
		
		Rigidbody rb = GetComponent<Rigidbody>();

		rb.velocity = new Vector3(0, 0, speed);
	}
	
	private void OnCollisionEnter (Collision collision) {
		if (collision.collider.CompareTag ("Car")) {
			FindObjectOfType<CoinsExplosion>().TriggerCoins();
		}

	}


}
