/*
 * Pushes this object's Rigidbody once along z with force 50 at start.
 */
using UnityEngine;

public class CoinKicker : MonoBehaviour {

	
	void Start ()
	{
		Rigidbody body = GetComponent<Rigidbody>();
		
		body.AddForce(0,0,50);
	}
}
