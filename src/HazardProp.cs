/*
 * Reports a car crash into a hazard piece to the RoadHazard that owns it. Start finds that owner
 * once, and OnCollisionEnter calls its DoCrash.
 */
using UnityEngine;

// This is a component attached to props that are part of a hazard. It is used to detect a crash of the car. 

public class HazardProp : MonoBehaviour
{
    // This is the hazard that contains the prop.
    private RoadHazard hazard;

    // Function automatically called by Unity when this object is instantiated. 
    // Usefull for most initialization.
    void Start()
    {
        // Get the hazard. Start by fetching the hazard component for the object. 
        GameObject gameObj = gameObject;
        // Checks this object first, then each parent up to the scene root, and stops at the first
        // RoadHazard it finds.
        while (hazard == null)
        {
            // Get the hazard component. 
            hazard = gameObj.GetComponent<RoadHazard>();

            // Get the parent game object.
            Transform parent_trans = gameObj.transform.parent;
            if (parent_trans == null)
            {
                // Break if we do not have any more parents.
                break;
            }

            // Get the game object of the parent transform.
            gameObj = parent_trans.gameObject;
        }
        // Without an owner the prop still collides but never reports a crash.
        if (hazard == null)
        {
            Debug.LogWarning("No hazard parent found for " + gameObject.name + "'.");
        }
    }

    // Function called automatically by Unity when this object or rigidbody is collided. 
    public void OnCollisionEnter(Collision collision)
    {
        // Check to see if we did not hit the ground.
        if (!collision.collider.CompareTag("Ground"))
        {
            // Contacts with objects tagged Ground are skipped above, so touching the road is not a
            // crash. Every other contact calls DoCrash once, when it begins.
            if (hazard != null)
            {
                hazard.DoCrash();
            }
        }
    }
}
