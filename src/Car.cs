/*
 * Base of the player's car and the traffic: the people riding in a car stay hidden until a crash,
 * then fly out with the car's speed once releaseDelay seconds have passed.
 */
using UnityEngine;

public abstract class Car : MonoBehaviour {

    public GameObject[] people;
    public ParticleSystem skidParticles;

    protected float crashTime;
    protected float releaseDelay;
    protected bool peopleReleased;

    public abstract bool IsCrashed();

    protected void HidePeopleObjects() {
        if (people == null) return;

        foreach (GameObject person in people) {
            if (person != null) {
                person.SetActive(false);
            }
        }
    }

    protected void CheckPeopleRelease(Rigidbody body) {
        if (Time.time - crashTime < releaseDelay) return;

        foreach (GameObject person in people) {
            if (person == null) continue;

            person.transform.parent = null;
            person.SetActive(true);

            Rigidbody personBody = person.GetComponent<Rigidbody>();
            if (personBody != null) {
                personBody.isKinematic = false;
                personBody.velocity = body.velocity;
            }
        }
        peopleReleased = true;
    }
}
