/*
 * Handles a broken joint: if the player's car isn't crashed and owns this object, an unbreakable
 * copy of the joint is added and the editor paused; the object is always unparented.
 */
using UnityEngine;

public class JointBreakScript : MonoBehaviour {
	public bool alwaysBreakOnCollision;

	public void OnJointBreak (float breakForce)
	{
		// If the player crashed, let this joint break oh well.
		GameObject player = Constants.FindPlayer();
		PlayerCar car = player.GetComponent<PlayerCar> ();
		FixedJoint joint = GetComponent<FixedJoint>();

		if (car != null && !car.IsCrashed () && Constants.IsChild (gameObject, player)) {
			Debug.Log ("Break that shouldn't have happened! Force=" + breakForce);
			// Add the joint back to my gameObject
			if (joint != null) {
				Debug.Log ("Remaking joint.");
				// The broken joint is removed after this callback, so a copy with infinite limits
				// replaces it.
				FixedJoint fj = gameObject.AddComponent<FixedJoint>();
				fj.anchor = joint.anchor;
				fj.axis = joint.axis;
				fj.breakForce = Mathf.Infinity;
				fj.breakTorque = Mathf.Infinity;
				fj.connectedAnchor = joint.connectedAnchor;
				fj.connectedBody = joint.connectedBody;
			}
			Debug.Break ();
		}
		gameObject.transform.parent = null;
	}
}
