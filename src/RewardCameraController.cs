/*
 * Holds a target GameObject and checks each frame whether it is set.
 */
using UnityEngine;

public class RewardCameraController : MonoBehaviour {

	public GameObject target;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		if(target != null) {
		}
	}
}
