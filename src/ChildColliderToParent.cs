/*
 * Forwards a collision on a child collider to a NonPlayerCar and/or PlayerCar on the parent
 * object.
 */
using UnityEngine;

public class ChildColliderToParent : MonoBehaviour {
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnCollisionEnter(Collision collision)
    {
        // Requires a parent object; both scripts are checked, so one parent can receive the
        // collision twice.
        NonPlayerCar nonPlayerCar = gameObject.transform.parent.gameObject.GetComponent<NonPlayerCar>();
        if (nonPlayerCar != null)
        {
            nonPlayerCar.OnCollisionEnter(collision);
        }

        PlayerCar playerCar = gameObject.transform.parent.gameObject.GetComponent<PlayerCar>();
        if (playerCar != null)
        {
            playerCar.OnCollisionEnter(collision);
        }
    }
}
