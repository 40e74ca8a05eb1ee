/*
 * The road camera. The title shows the camera's own starting view; StartGame glides it to the
 * game view behind the player and lets time run, the game view follows the player's z, and
 * EndGame glides up and back to an overview of the crash, then hands the view to pinch zoom.
 * Moves run in unscaled time.
 */
using UnityEngine;

public class CameraController : MonoBehaviour {

	enum Mode { TITLE, TO_GAME, GAME, TO_OVERVIEW, OVERVIEW }

	// Game view: height, distance behind the player and downward angle
	public float gameHeight = 3.5f;
	public float gameDistance = 7f;
	public float gameAngle = 15f;
	public float startGameTime = 0.75f;

	// Overview: how far it rises and backs away from the game view
	public float overviewRise = 8f;
	public float overviewBack = 6f;
	public float overviewAngle = 40f;
	public float overviewTime = 2f;

	public float shakeTime = 0.5f;

	private Mode mode = Mode.TITLE;
	private float gameX;

	private float moveStartTime;
	private Vector3 fromPosition;
	private Quaternion fromRotation;
	private Vector3 overviewPosition;

	private float shakeEndTime;
	private float shakeAmount;
	private Vector3 shakeOffset;

	public void StartGame() {
		if (mode != Mode.TITLE) {
			return;
		}
		gameX = transform.position.x;
		BeginMove(Mode.TO_GAME);
	}

	public void SkipToGameMode() {
		mode = Mode.GAME;
		gameX = transform.position.x;
		transform.position = GameViewPosition();
		transform.rotation = Quaternion.Euler(gameAngle, 0f, 0f);
	}

	public void EndGame() {
		BeginMove(Mode.TO_OVERVIEW);
		overviewPosition = fromPosition + new Vector3(0f, overviewRise, -overviewBack);
	}

	public void Shake(float magnitude) {
		shakeAmount = Mathf.Min(magnitude * 0.01f, 0.6f);
		shakeEndTime = Time.unscaledTime + shakeTime;
	}

	/// <summary>
	/// Pulls the game view back and up, for big vehicles.
	/// </summary>
	public void AdjustCamera(float adjust) {
		gameHeight += adjust;
		gameDistance += adjust;
	}

	void LateUpdate() {
		transform.position -= shakeOffset;
		shakeOffset = Vector3.zero;

		if (mode == Mode.TO_GAME) {
			float t = MoveProgress(startGameTime);
			transform.position = Vector3.Lerp(fromPosition, GameViewPosition(), t);
			transform.rotation = Quaternion.Lerp(fromRotation, Quaternion.Euler(gameAngle, 0f, 0f), t);
			if (t >= 1f) {
				mode = Mode.GAME;
				Time.timeScale = 1f;
			}
		} else if (mode == Mode.GAME) {
			transform.position = GameViewPosition();
		} else if (mode == Mode.TO_OVERVIEW) {
			float t = MoveProgress(overviewTime);
			transform.position = Vector3.Lerp(fromPosition, overviewPosition, t);
			transform.rotation = Quaternion.Lerp(fromRotation, Quaternion.Euler(overviewAngle, 0f, 0f), t);
			if (t >= 1f) {
				mode = Mode.OVERVIEW;
				PinchZoom pinchZoom = GetComponent<PinchZoom>();
				if (pinchZoom != null) {
					pinchZoom.Activate(transform.rotation);
				}
			}
		}

		float shakeLeft = shakeEndTime - Time.unscaledTime;
		if (shakeLeft > 0f) {
			float amount = shakeAmount * shakeLeft / shakeTime;
			shakeOffset = new Vector3(Random.Range(-amount, amount), Random.Range(-amount, amount), 0f);
			transform.position += shakeOffset;
		}
	}

	private void BeginMove(Mode newMode) {
		mode = newMode;
		moveStartTime = Time.unscaledTime;
		fromPosition = transform.position - shakeOffset;
		fromRotation = transform.rotation;
	}

	// Eases in and out from 0 to 1 over the move's time.
	private float MoveProgress(float duration) {
		float t = Mathf.Clamp01((Time.unscaledTime - moveStartTime) / duration);
		return t * t * (3f - 2f * t);
	}

	private Vector3 GameViewPosition() {
		float playerZ = Constants.FindPlayer().transform.position.z;
		return new Vector3(gameX, gameHeight, playerZ - gameDistance);
	}
}
