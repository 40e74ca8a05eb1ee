using UnityEngine;

public class InsideCar : MonoBehaviour
{
  Vector3 startPosition;
  Vector3 targetAnchor;
  Vector3 startAnchor;
  float startTime;

  // When the video ends, the inside car joint's anchor is set back to its start
  // Because of a bug with unity, we delay this action for this many seconds
  private float enableAtTime = 0.2f;
  // The amount of time we wait until we check if the joint is broken, doesn't
  // matter if the object is out of the collider or not.
  private float checkAtTime = 1.0f;

  // Where the 'target position' of the inside car is
  ConfigurableJoint joint;

  Car parentCar;

  // Use this for initialization
  void Start()
  {
    IgnoreColliders(true);

    startPosition = transform.localPosition;
    print("Inside obj start pos: " + startPosition);
    startTime = Time.time;
    joint = GetComponent<ConfigurableJoint>();
    targetAnchor = joint.connectedAnchor;
    startAnchor = new Vector3(targetAnchor.x, targetAnchor.y, 0);
    joint.connectedAnchor = startAnchor;

    parentCar = transform.parent.gameObject.GetComponent<Car> ();
  }

  // Update is called once per frame
  void Update()
  {

  }
  public float extraEjectImpulse = 5.0f;
  void FixedUpdate()
  {
    float t = Time.time - startTime;

    // Wait a little bit to set the anchor back so we avoid bugs
    if (t > enableAtTime && joint != null)
    {
      // board crash and roll back
      joint.zMotion = ConfigurableJointMotion.Locked;
      joint.connectedAnchor = Vector3.Lerp(startAnchor, targetAnchor, t);

      // Check if well outside the colliders.
      float z = transform.localPosition.z - joint.anchor.z;

      if (parentCar.IsCrashed() && joint.zDrive.positionSpring > 0)
      {
        // If parent crashed, set spring to 0 so the object will fly free
        // after the point the car crashed.
        print("Parent car is crashed, setting drive spring to 0.");
        JointDrive drive = joint.zDrive;
        drive.positionSpring = 0;
        drive.positionDamper = 1;
        joint.zDrive = drive;
      }
      else if (t > checkAtTime)
      {
        // Allow the object to flow free when well outside of the car.
        if (z < -joint.linearLimit.limit + 0.05f)
        {
          Rigidbody parentBody = transform.parent.GetComponent< Rigidbody >();
          Rigidbody body = GetComponent<Rigidbody>();

          float zVel = parentBody.velocity.z + body.velocity.z;
          print("Inside car joint hit limit! z vel: " + zVel);

          body.AddForce(new Vector3(0f, 0f, -extraEjectImpulse), ForceMode.VelocityChange);

          IgnoreColliders(false);

          Destroy(joint);
          joint = null;
          transform.parent = null;
        }
      }
    }
  }

  // Ignore when the object is in the truck because it starts underneath
  // putting it inside the colliders. This will make it flow through, but
  // we turn it back on when the joint hits its limit.
  private void IgnoreColliders(bool ignore)
  {
    Collider[] colliders = transform.parent.gameObject.GetComponents<Collider>();
    Collider collider = GetComponent<Collider>();
    foreach (Collider other in colliders)
    {
      Physics.IgnoreCollision(other, collider, ignore);
    }
  }
}
