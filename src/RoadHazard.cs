/*
 * A hazard on the road, on a prefab under Resources "Hazards/". Placed in a lane, it keeps that
 * lane's speed until something hits it; then its pieces fly free.
 */
using UnityEngine;

public class RoadHazard : MonoBehaviour {

	public string hazardName = "Hazard";
	public float frequency = 1f;
	public float length = 4f;
	public bool opposingSide;

	private float velocity;
	private bool crashed;

	public void SetupForLane(int lane, Vector3 playerPosition, float z) {
		transform.position = new Vector3(Constants.GetXPositionForLane(lane), 0.025f, z);
		velocity = Constants.DEFAULT_LANE_VELOCITIES[lane];
	}

	void FixedUpdate() {
		if (!crashed) {
			transform.position += new Vector3(0f, 0f, velocity * Time.fixedDeltaTime);
		}

		GameObject player = Constants.FindPlayer();
		if (player != null && player.transform.position.z - transform.position.z > 50f) {
			Destroy(gameObject);
		}
	}

	public void DoCrash() {
		if (crashed) {
			return;
		}
		crashed = true;

		foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>()) {
			body.isKinematic = false;
			body.useGravity = true;
			body.velocity = new Vector3(0f, 0f, velocity);
		}
	}
}
