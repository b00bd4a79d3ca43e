using UnityEngine;

// This class implements the Jump like a bouncing ball
public class GravityBounceMovement : MonoBehaviour 
{
	// Start speed of object on Y axis
	[Tooltip ("The speed of object")]
	public float Speed;
  public float StartSpeed;
	// Y position of floor
	[Tooltip ("The position of the floor where the object will bounce")]
	public float FloorPosition;
	// The gravity of object
	[Tooltip ("The gravity of the object")]
	public float Gravity;
	// Value of gravity to decrease
	[Tooltip ("The amount that the gravity will decrease in each bounce")]
	public float GravityDec;
	// Will be the size of object considered
	[Tooltip ("Will the size of object be considered in contact with the floor?")]
	public bool IncludeObjectSize;
	// The speed value without gravity and friction
	float CurrentSpeed;
	// Speed decrement
	public float SpeedDec;
	// the speed decrement at the moment
	float CurrentSpeedDec;
  public bool StopJump;
	// Execute the jump again with the same parameters
	[Tooltip ("Will the object jump continuously?")]
	public bool JumpContinuously;
	public float TimeToJumpAgain;
	float CurrentTimeToJumpAgain;

	public bool RandomSpeed;
  public float MinRandomSpeed;
	void Start () 
	{
		// Increase the floor value based on the size of object
		if (IncludeObjectSize)
		{
			// Moves the floor up by half the object's height so its bottom, not its centre,
			// touches the floor; this is done once, so the field keeps the changed value.
			FloorPosition += transform.localScale.y * 0.5f;
		}
		// Save the speed start
		CurrentSpeed = StartSpeed;
	}

	void Update () 
	{
		// Check if the object is continuing jumping
		if (!StopJump)
		{
			// Go Up
			transform.Translate(0, CurrentSpeed * Time.deltaTime, 0);
			// Apply gravity
			CurrentSpeed -= Gravity * Time.deltaTime;
			// Check if the object reach the floor
			if (transform.position.y <= FloorPosition)
			{
				// Correct the position of object
				Vector3 floorPosition = transform.position;
				floorPosition.y = FloorPosition;
				transform.position = floorPosition;
				// Decrease the speed
				CurrentSpeedDec += SpeedDec;
        // After each bounce the launch speed is the full Speed minus the total decrement so far;
        // with Speed 10 and SpeedDec 2 it gives 8, 6, 4, 2, then 0, which stops the jump.
        CurrentSpeed = Speed - CurrentSpeedDec;
				// Stop the jump
				if (CurrentSpeed <= 0)
				{
					StopJump = true;
					// Starts the wait before the next jump; it counts down only when
					// JumpContinuously is set.
					CurrentTimeToJumpAgain = TimeToJumpAgain;
				}
			}
		}
		else
		{
			if (JumpContinuously)
			{
				CurrentTimeToJumpAgain -= Time.deltaTime;

				if (CurrentTimeToJumpAgain <= 0)
				{
					StopJump = false;
          if (!RandomSpeed)
          {
            CurrentSpeed = Speed;
          }
          else
          {
            // The random launch speed is drawn between MinRandomSpeed and Speed.
            CurrentSpeed = Random.Range(MinRandomSpeed, Speed);
          }
					// Resetting the total decrement lets later bounces fall off again from Speed.
					CurrentSpeedDec = 0;
				}
			}
		}
	}
}
