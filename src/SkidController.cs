/*
 * Each physics step, moves this object to the player's position plus this object's starting world
 * position, until Stop freezes it where it is.
 */
using UnityEngine;

public class SkidController : MonoBehaviour {

    PlayerCar player;
    Vector3 initialPos;
    bool active = true;

	// Use this for initialization
	void Start () {
        // Needs an active object named Player that has a PlayerCar component.
        GameObject playerObj = GameObject.Find("Player");
        this.player = playerObj.GetComponent<PlayerCar>();

        // The starting world position itself becomes the offset from the player.
        this.initialPos = transform.position;
    }

    void FixedUpdate()
    {
        if (this.active)
        {
            transform.position = this.player.transform.position + this.initialPos;
        }
    }

    public void Stop()
    {
        this.active = false;
    }

    public bool IsStopped()
    {
        return !this.active;
    }

}
