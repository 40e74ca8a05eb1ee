/*
 * Turns a two-finger pinch into a field-of-view zoom that also turns the camera toward the point
 * under the pinch. When a pinch begins, Update casts one ray through the touch midpoint to fix a
 * target rotation and a lower field-of-view bound for that gesture. Later frames only change the
 * field of view and blend the rotation from startDirection toward the target. Nothing happens
 * until active is set.
 */
using UnityEngine;

public class PinchZoom : MonoBehaviour
{
	public bool active = false;
	public float perspectiveZoomSpeed = 0.5f;        // The rate of change of the field of view in perspective mode.
	public float minDistance = 15;
	public float maxDistance = 100;
	public float minFieldOfView = 20;
	
	float startFieldOfView;
	Quaternion startDirection;
	bool zooming = false;
	float fovLimit;
	Quaternion target;
	Camera cam;
	
	void Start () {
		cam = GetComponent<Camera>();
		startFieldOfView = cam.fieldOfView;
		startDirection = transform.rotation;
	}

	/// <summary>
	/// Sets the rotation that the blend starts from at the full field of view, and enables pinch
	/// handling.
	/// </summary>
	public void Activate(Quaternion startDirection) {
		this.startDirection = startDirection;
		active = true;
	}

	void Update ()
	{
		// If there are two touches on the device...
		if (Input.touchCount == 2 && active)
		{
			// Store both touches.
			Touch touchZero = Input.GetTouch(0);
			Touch touchOne = Input.GetTouch(1);

			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

			// Find the midpoint between the two new touch positions (i.e. the zoom center screen point)
			Vector2 zoomPos = (touchZero.position + touchOne.position) / 2;

			// If just entered pinch zoom, update the zoom target center and screen point
			if (!zooming)
			{
				// Find the distance to the object hit under the zoom center point
				Ray ray = cam.ScreenPointToRay(new Vector3(zoomPos.x, zoomPos.y, 1f));
				float zPlane = maxDistance;
				RaycastHit hit;
					if (Physics.Raycast(ray, out hit) && hit.collider != null) {
					GameObject hitObject = hit.collider.gameObject;
					// Only the z offset between the camera and the hit object counts as distance;
					// a miss keeps maxDistance.
					zPlane = hitObject.transform.position.z - transform.position.z;
				}
				zPlane = Mathf.Clamp(zPlane, minDistance, maxDistance);
				
				target = new Quaternion();
				target.SetLookRotation(ray.direction);
				// Nearer targets allow a narrower view: with minFieldOfView 20 and minDistance 15,
				// a zPlane of 60 gives 20 * 15 / 60 = 5.
				fovLimit = minFieldOfView * minDistance / zPlane;
				
				zooming = true;
			}
			
			// Find the magnitude of the vector (the distance) between the touches in each frame.
			float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
			float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
			
			// Find the difference in the distances between each frame.
			float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
			
			// Change the field of view based on the change in distance between the touches.
			cam.fieldOfView += deltaMagnitudeDiff * perspectiveZoomSpeed;
			
			// Clamp the field of view between the zoom limit and the starting field of view.
			cam.fieldOfView = Mathf.Clamp(cam.fieldOfView, fovLimit, startFieldOfView);
			// A field of view at fovLimit maps to 1, meaning fully turned to the target, and the
			// starting field of view maps to 0.
			float fovProportion = MathUtils.Map(cam.fieldOfView, fovLimit, startFieldOfView, 1, 0, MathUtils.SquareInterpolator);
			transform.rotation = Quaternion.Lerp(startDirection, target, fovProportion);
			Debug.Log("FOV=" + cam.fieldOfView + ", p=" + fovProportion);
		}
		else if (Input.touchCount < 2)
		{
			// This is cleared only below two touches, so the next pinch recomputes target and
			// fovLimit.
			zooming = false;
		}
	}
}
