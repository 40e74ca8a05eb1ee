using System.Collections;
using UnityEngine;

// An onlooker that droops its head when the car it watches is no news.
public class WatchCar : MonoBehaviour {
	private const float SAD_ANGLE = 30f;
	private const float SAD_TIME = 0.5f;

	public Transform head;

	public void GetSad() {
		StartCoroutine(LookDown());
	}

	IEnumerator LookDown() {
		Transform target = head != null ? head : transform;
		float turned = 0f;
		while(turned < SAD_ANGLE) {
			float step = Mathf.Min(SAD_ANGLE - turned, SAD_ANGLE / SAD_TIME * Time.deltaTime);
			target.Rotate(step, 0, 0);
			turned += step;
			yield return null;
		}
	}
}
