using UnityEngine;

// This class implements important and frequently used math functions
public class MathHelper : MonoBehaviour 
{
	// Return the angle between the other transform and this
	public static float LookAt(Vector3 rotation, Vector3 position, Vector3 target)
	{
		// The angle that is represented by a vector (positive/negative numbers [circulary])
		var angle = Mathf.Atan2(position.z - target.z, position.x - target.x) * 180 / Mathf.PI;
		
		// Atan2 runs from the target to this object, so the sign is flipped; for example a target
		// straight along +X gives atan2(0,-1) = 180 and returns -180.
		return -angle;
	}
	
	// Return the angle between the other transform and this
	public static float LookAt(Vector3 position, Vector3 target)
	{
		// The angle that is represented by a vector (positive/negative numbers [circulary])
		var angle = Mathf.Atan2(position.z - target.z, position.x - target.x) * 180 / Mathf.PI;
		
		return -angle;
	}
	
	// Return the minimun value in a integer list
	public static int ListMin (int[] list)
	{
		// An empty array returns 0, which cannot be told apart from a real minimum of 0.
		int min = 0;
		if (list.Length > 0)
		{
			min = list[0];
			if (list.Length > 1)
			{
				for (int i = 1; i < list.Length; i++)
				{
					if (list[i] < min)
					{
						min = list[i];
					}
				}
			}
		}
		
		return min;
	}
	
	// Return the minimun value in a float list
	public static float ListMin (float[] list)
	{
		// As with the integer version, an empty array yields 0.
		float min = 0;
		if (list.Length > 0)
		{
			min = list[0];
			if (list.Length > 1)
			{
				for (int i = 1; i < list.Length; i++)
				{
					if (list[i] < min)
					{
						min = list[i];
					}
				}
			}
		}
		
		return min;
	}
}
