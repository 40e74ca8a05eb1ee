/*
 * Forwards a spring joint breaking on this object to springWalker's FellDown.
 */
using UnityEngine;

public class PersonSpring : MonoBehaviour {
    public SpringWalker springWalker;

    private void OnJointBreak(float breakForce) {
        springWalker.FellDown();
    }
}
