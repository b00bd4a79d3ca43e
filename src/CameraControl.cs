using UnityEngine;

// This class implements the camera control
public class CameraControl : MonoBehaviour
{
	// Transform of target that the camera will follow
	public Transform Target;
	// Speed of movement
	public float Speed;
	// Rotation speed of camera turns to target
	public float RotationSpeed;
	// The current rotation of the camera
	public Vector3 Rotation;
	
	// Save the original rotation 
	void Start()
	{
		// Only Y is ever smoothed afterwards, so X and Z keep the values captured here for the
		// life of the object.
		Rotation = transform.eulerAngles;
	}
	
	// Translate the object to the target
	public void TranslateToTarget()
	{
		// The step is proportional to the remaining distance, so the camera eases in and slows as
		// it nears the target; Speed times deltaTime above 1 overshoots.
		transform.Translate((Target.position - transform.position) * Speed * Time.deltaTime, Space.World);
	}
	
	// Rotate the object to the target's direction
	public void RotateToTarget(Vector3 rotation)
	{
	    // Only rotate on the Y axis
		Rotation.y = Rotation.y + (rotation.y - Rotation.y) * Time.deltaTime * RotationSpeed;
		
		// Rotate the object
		transform.eulerAngles = Rotation;
	}
}
