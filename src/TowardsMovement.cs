using UnityEngine;

// This class implements a simple follow movement towards the target
public class TowardsMovement : MonoBehaviour {
	// The target that the object will follow
	[Tooltip ("Transform that the object will follow")]
	public Transform Target;
	// Speed of object
	[Tooltip ("The object Speed")]
	public float Speed;
	// The minimun distance between the target and object
	[Tooltip ("The minimum distance between the target and the object")]
	public float MinDistance;
	// Do the object need to rotate based on the target's position
	[Tooltip ("Will the object look at the target direction?")]
	public bool LookAtTarget;
	// The current Speed
	float CurrentSpeed;
	// The acceleration to decrease the speed
	[Tooltip ("The object aceleration")]
	public float Aceleration;

	void Start () {
	
	}
	// Update is called once per frame
	void Update () {
		// Verify if the object will go to the target or not
		if (Vector3.Distance(Target.position, transform.position) > MinDistance)
		{
			// Accelerate the speed
			if (CurrentSpeed < Speed)
			{
				// Acceleration can push CurrentSpeed slightly above Speed for one frame before the
				// next frame clamps it.
				CurrentSpeed += Aceleration * Time.deltaTime;
			}
			else
			{
				CurrentSpeed = Speed;
			}
		}
		else
		{
			// Slowdown the speed
			if (CurrentSpeed > 0)
			{
				// Slowing by a whole step can make CurrentSpeed briefly negative, which moves the
				// object away from the target until the next frame sets it to 0.
				CurrentSpeed -= Aceleration * Time.deltaTime;
			}
			else
			{
				CurrentSpeed = 0;
			}
		}
		// Move the object
		transform.Translate((Target.position - transform.position) * CurrentSpeed * Time.deltaTime, Space.World);
		// Rotate the object
		if (LookAtTarget)
		{
			// The 90 degree offset turns the angle from MathHelper into a Y rotation that faces
			// the target.
			transform.eulerAngles = new Vector3(0.0f, MathHelper.LookAt(transform.eulerAngles, transform.position, Target.position) - 90, 0.0f);
		}
	}
}
