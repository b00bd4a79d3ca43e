using UnityEngine;

// This class implements the moviment in circular path
public class CircularMovement : MonoBehaviour
{
  // Radius of circle
  [Tooltip ("The Circle radius (width and height)")]
  public Vector2 CircleRadius;
  // Center point of circle
  [Tooltip ("The Center point that the object will rotate around")]
  public Vector3 CenterPoint;
  // Optional transform used for reference to pick the circle radius and center point
  [Tooltip ("Optional transform used for reference to pick the circle radius and center point (This will override the original circle radius and center point)")]
  public Transform TransformReference;
  // Speed of object
  [Tooltip ("The object Speed")]
  public float Speed;
  // The start point of the circle
  [Tooltip ("The point of the circle where the object will start")]
  public float StartPoint;
  // The current point of the object in circle
  [Tooltip ("The point of the circle where the object is moving")]
  public float CurrentPoint;
  // Will be the anticlockwise?
  [Tooltip ("Direction that the object will follow")]
  public bool AntiClockwise;
  // The clockwise or anticlockwise factor (1 or -1)
  float CwFactor;
  // The current position of the object
  Vector3 CurrentPosition;
  void Start()
  {
    // Get the center point and radius based on the transform
    if (TransformReference)
    {
      CenterPoint = TransformReference.position;
      // Half the scale is used because localScale is taken as the full diameter on each axis.
      CircleRadius = new Vector2(TransformReference.localScale.x * 0.5f, TransformReference.localScale.z * 0.5f);
    }
    // Set the position based on the start point
    CurrentPoint = StartPoint;
    CurrentPosition = transform.position;
  }

  void Update()
  {
    // Set the clockwise rule
    if (AntiClockwise)
    {
      CwFactor = -1;
    }
    else
    {
      CwFactor = 1;
    }
    // Get the position based on the circle equation
    CurrentPosition.x = CenterPoint.x + Mathf.Cos(CurrentPoint) * CircleRadius.x;
    // CurrentPoint goes to Cos and Sin as radians, so it is wrapped below after each lap of 2π.
    CurrentPosition.z = CenterPoint.z + Mathf.Sin(CurrentPoint) * CircleRadius.y;
    // Go through the circle
    CurrentPoint += Speed * CwFactor * Time.deltaTime;
    // Check the limit of a cycle
    if (CurrentPoint > Mathf.PI * 2)
    {
      CurrentPoint -= Mathf.PI * 2;
    }
    else if (CurrentPoint < 0)
    {
      // Moving anticlockwise, a negative value is brought back by adding a lap, matching the upper
      // wrap.
      CurrentPoint = Mathf.PI * 2 + CurrentPoint;
    }
    // Set the object position
    transform.position = CurrentPosition;
  }
}
