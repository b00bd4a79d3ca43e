using UnityEngine;

// This class implements the bounce path based on the Square strategy, but with a little difference
public class BounceMovement : MonoBehaviour
{
  // Speed of object on X and Y axis
  [Tooltip ("The speed of object on X and Y axis")]
  public Vector2 SpeedDirections;
  // The square area (x position , y position, width is z, height on w)
  [Tooltip ("The square area size (x,y,width,height)")]
  public Vector4 SquareSize;
  // Optional transform used for reference to pick the square size
  [Tooltip ("Optional transform used for reference to pick the square size (This will override the original square size)")]
  public Transform TransformReference;
  // Will the size of object be considered in square area size?
  [Tooltip ("Will the size of object be considered in square area size?")]
  public bool IncludeObjectSize;
  // The real area size (min x, max x, min z, max z)
  Vector4 AreaSize;
  // The current position of the object in a periodic loop
  Vector3 Position;
  // Current speed of object on X and Y axis
  Vector2 CurrentSpeedDirections;
  void Start()
  {
    // Get the center point and size based on the transform
    if (TransformReference)
    {
      // The reference is read as a flat XZ rectangle: its position gives the centre and its
      // localScale x and z give width and depth.
      SquareSize = new Vector4(TransformReference.position.x, TransformReference.position.z, TransformReference.localScale.x, TransformReference.localScale.z);
    }
    // Calculate the area
    AreaSize = new Vector4(SquareSize.x - SquareSize.z * 0.5f, SquareSize.x + SquareSize.z * 0.5f, SquareSize.y - SquareSize.w * 0.5f, SquareSize.y + SquareSize.w * 0.5f);
    // Include the size of the object
    if (IncludeObjectSize)
    {
      // Shrinks every side by half the object's scale; for a width 10 area and scale 2 the X range
      // becomes -4..4 around the centre instead of -5..5.
      AreaSize += new Vector4(transform.localScale.x * 0.5f, -transform.localScale.x * 0.5f, transform.localScale.z * 0.5f, -transform.localScale.z * 0.5f);
    }
    // Save the speed
    CurrentSpeedDirections = SpeedDirections;
  }

  /// <summary>
  /// X is moved and clamped before Z, so each axis bounces on its own and a corner hit reverses
  /// both speeds in the same frame.
  /// </summary>
  void Update()
  {
    // Save the current position
    Position = transform.position;
    // Walk on X axis
    Position.x += CurrentSpeedDirections.x * Time.deltaTime;
    // Verify if there are segment is finished
    CheckLimits(0);
    // Walk on Y axis
    Position.z += CurrentSpeedDirections.y * Time.deltaTime;
    // Verify if there are segment is finished
    CheckLimits(1);
    // Update the object position
    transform.position = Position;
  }

  // Check the limit of the segment and update the corner position
  void CheckLimits(int axis)
  {
    // Check limit on X axis
    if (axis == 0)
    {
      // The position is clamped back onto the edge before the speed is flipped, so the object
      // never stays outside and flips again on the next frame.
      if (Position.x < AreaSize.x || Position.x > AreaSize.y)
      {
        // Fix the patch position
        Position.x = (Position.x < AreaSize.x) ? AreaSize.x : AreaSize.y;
        // Change the direction
        CurrentSpeedDirections.x *= -1;
      }
    }
    // Check limit on Y axis
    else
    {
      if (Position.z < AreaSize.z || Position.z > AreaSize.w)
      {
        // Fix the patch position
        Position.z = (Position.z < AreaSize.z) ? AreaSize.z : AreaSize.w;
        // Change the direction
        CurrentSpeedDirections.y *= -1;
      }
    }
  }
}
