/*
 * Spins the object around a vertical axis through the center of its combined renderer bounds, at
 * rotationSpeed degrees per second. The center is computed once in Start, so the pivot stays at
 * that world point, and the object needs its own Renderer.
 */
using UnityEngine;

public class CoinSpin : MonoBehaviour {

	private Vector3 centerVector3;
	public float rotationSpeed = 65f;
	public bool isSpinning=true;
	// Use this for initialization
	void Start () {

		
		centerVector3 = GetCenterVector(gameObject);


	}
	
	// Update is called once per frame
	void Update () {
		if (isSpinning)
			transform.RotateAround(centerVector3, Vector3.up, rotationSpeed * Time.deltaTime);
	}



	Vector3 GetCenterVector(GameObject carGameObject) {
        Renderer r = carGameObject.GetComponent<Renderer>();
        Bounds bounds = r.bounds;

        Renderer[] rList = carGameObject.GetComponentsInChildren<Renderer>();

        foreach(Renderer child in rList) {
            if(child != r) {

                bounds.Encapsulate(child.bounds);
            }
        }


        return bounds.center;
	}
}
