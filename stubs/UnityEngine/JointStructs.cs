// Stand-in for Unity's joint and wheel value types: JointDrive, JointLimits, SoftJointLimit and WheelHit.
namespace UnityEngine
{
	public struct JointDrive
	{
		public float positionSpring { get; set; }
		public float positionDamper { get; set; }
		public float maximumForce { get; set; }
	}

	public struct JointLimits
	{
		public float min { get; set; }
		public float max { get; set; }
	}

	public struct SoftJointLimit
	{
		public float limit { get; set; }
	}

	public struct WheelHit
	{
		public float forwardSlip { get; set; }
		public float sidewaysSlip { get; set; }
	}
}
