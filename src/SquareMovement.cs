using UnityEngine;

// This class implements the Square path
public class SquareMovement : MonoBehaviour
{
  // Size of Square
  [Tooltip ("The Square size (width and height)")]
  public Vector2 SquareSize;
  // Optional transform used for reference to pick the square size
  [Tooltip ("Optional transform used for reference to pick the square size (This will override the original square size)")]
  public Transform TransformReference;
  // The side index
  [Tooltip ("The current side of the square where the object is moving")]
  public int SideIndex;
  // The four corners of square
  Vector3[] Corners;
  // The object Speed
  [Tooltip ("The object Speed")]
  public float Speed;
  // The start corner
  Vector3 StartCorner;
  // The last corner
  Vector3 LastCorner;
  // The next corner
  Vector3 NextCorner;
  // Will be the anticlockwise?
  [Tooltip ("Direction that the object will follow")]
  public bool AntiClockwise;
  // The clockwise or anticlockwise factor (1 or -1)
  float CwFactor;

  void Start()
  {
    // Save the center position
    StartCorner = transform.position;
    // Get the center point and size based on the transform
    if (TransformReference)
    {
      SquareSize.x = TransformReference.localScale.x;
      SquareSize.y = TransformReference.localScale.z;
      // The start corner is the reference's minimum X and maximum Z edge, and the object keeps its
      // own height.
      StartCorner = new Vector3(TransformReference.position.x - TransformReference.localScale.x * 0.5f, transform.position.y, TransformReference.position.z + TransformReference.localScale.z * 0.5f);
    }
    // Get four corners
    SetCorners();
    // Switch the side corner
    SwitchSide();
    // Set the object position
    SetPositionOnCorner();
  }

  void Update()
  {
    if (AntiClockwise)
    {
      CwFactor = -1;
    }
    else
    {
      CwFactor = 1;
    }
    // Walk around square
    Move(Speed);
    // Verify if there are corner is reached
    CheckLimit();
  }

    // Move the object on the sides of square
  void Move(float speed)
  {
    // Sides 0..3 go +X, -Z, -X, +Z; CwFactor reverses all four for anticlockwise travel.
    switch (SideIndex)
    {
      case 0:
        // Move to X axis
        transform.Translate(speed * CwFactor * Time.deltaTime, 0, 0, Space.World);
        break;
      case 1:
        // Move to Z axis
        transform.Translate(0, 0, -speed * CwFactor * Time.deltaTime, Space.World);
        break;
      case 2:
        // Move to X axis
        transform.Translate(-speed * CwFactor * Time.deltaTime, 0, 0, Space.World);
        break;
      case 3:
        // Move to Z axis
        transform.Translate(0, 0, speed * CwFactor * Time.deltaTime, Space.World);
        break;
    }
  }

    // Check the limit of the segment and update the corner position
  void CheckLimit()
  {
    int limitcode = 0;
    switch (SideIndex)
    {
      case 0:
        // The corner tests compare against only the corner ahead in the current direction, so a
        // side index outside 0..3 never moves or switches.
        if (transform.position.x < LastCorner.x && AntiClockwise)
        {
          limitcode = 1;
        }
        if (transform.position.x > NextCorner.x && !AntiClockwise)
        {
          limitcode = 2;
        }
        break;
      case 1:
        if (transform.position.z > LastCorner.z && AntiClockwise)
        {
          limitcode = 1;
        }
        if (transform.position.z < NextCorner.z && !AntiClockwise)
        {
          limitcode = 2;
        }
        break;
      case 2:
        if (transform.position.x > LastCorner.x && AntiClockwise)
        {
          limitcode = 1;
        }
        if (transform.position.x < NextCorner.x && !AntiClockwise)
        {
          limitcode = 2;
        }
        break;
      case 3:
        if (transform.position.z < LastCorner.z && AntiClockwise)
        {
          limitcode = 1;
        }
        if (transform.position.z > NextCorner.z && !AntiClockwise)
        {
          limitcode = 2;
        }
        break;
    }
    if (limitcode > 0)
    {
      if (limitcode == 1)
      {
        // Switch to last corner
        transform.position = LastCorner;
        // Anticlockwise travel steps the side index down and clockwise travel steps it up;
        // SwitchSide then wraps it into 0..3.
        SideIndex--;
      }
      else
      {
        // Switch to next corner
        transform.position = NextCorner;
        SideIndex++;
      }
      // Switch the side corner
      SwitchSide();
    }
  }

  // Switch the current corner
  void SwitchSide()
  {
    // Reverse the side index to repeat the movement
    if (SideIndex > 3)
    {
      SideIndex = 0;
    }
    if (SideIndex < 0)
    {
      SideIndex = 3;
    }
    // Switch the corners
    switch (SideIndex)
    {
      case 0:
        LastCorner = Corners[0];
        NextCorner = Corners[1];
        break;
      case 1:
        LastCorner = Corners[1];
        NextCorner = Corners[2];
        break;
      case 2:
        LastCorner = Corners[2];
        NextCorner = Corners[3];
        break;
      case 3:
        LastCorner = Corners[3];
        NextCorner = Corners[0];
        break;
    }
  }

  // Set the object position when it is on a corner
  void SetPositionOnCorner()
  {
    // Correct the object position on a corner
    transform.position = Corners[SideIndex];
  }

  // Calculate the four corners
  void SetCorners()
  {
    // Create the four corners based on start point and size
    Corners = new Vector3[4];
    Corners[0] = StartCorner;
    // The corners go +X, then -Z, then back along X, giving a rectangle walked clockwise when
    // viewed from above.
    Corners[1] = StartCorner + new Vector3(SquareSize.x, 0, 0);
    Corners[2] = StartCorner + new Vector3(SquareSize.x, 0, -SquareSize.y);
    Corners[3] = StartCorner + new Vector3(0, 0, -SquareSize.y);
  }
}
