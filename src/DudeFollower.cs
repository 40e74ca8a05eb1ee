/*
 * Start captures the offset once and Update reapplies it each frame, so dude must be assigned
 * before Start runs.
 */
using UnityEngine;

public class DudeFollower : MonoBehaviour
{
    public GameObject dude;
    private float dx;
    private float dz;
    // Use this for initialization
    void Start()
    {
        Vector3 dPos = dude.transform.position;
        Vector3 tPos = transform.position;
        // Example: object at x 5 and dude at x 2 gives dx 3.
        dx = tPos.x - dPos.x;
        dz = tPos.z - dPos.z;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 tPos = transform.position;
        // Y stays this object's own, ignoring dude's height.
        transform.position = new Vector3(dude.transform.position.x + dx, tPos.y, dude.transform.position.z + dz);
    }
}
