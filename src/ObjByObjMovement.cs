using UnityEngine;

// This class implements the walking around object based on the Object's position
public class ObjByObjMovement : MonoBehaviour
{
  // The points that the object will follow
  [Tooltip ("The list of points that the object will follow")]
  public Vector3[] PointList;
  // Optional reference to get the points
  [Tooltip ("Optional list of transforms to pick the point list")]
  public Transform[] TransformList;
  // The parent of transfoms
  [Tooltip ("The parent object that contains the transforms")]
  public Transform ParentHolder;
  // The object speed
  [Tooltip ("The object Speed")]
  public float Speed;
  // Will it be clockwise or anticlockwise
  [Tooltip ("Direction that the object will follow")]
  public bool AntiClockwise;
  // The start segment
  [Tooltip ("The segment where the object will start")]
  public int StartSegment;
  // The clockwise or anticlockwise factor (1 or -1)
  float CwFactor;
  // The current segment
  Vector4 CurrentSegment;
  // The segment index
  int SegmentIndex;
  // The list of segments that compound the patch
  Vector4[] Segments;
  // Size of patch
  Vector2 PatchSize;
  // Position patch
  float PatchPosition;
  // Direction patch
  int DirectionIndex;
  // The speed directions
  Vector4 SpeedDirections;
  // The limit points
  Vector4 LimitPoints;
  // Modifier for Y axis
  Vector4 LimitPointsY;
  // The clockwise limit direction modifier type
  Vector4 ClockwiseLimitDirection;
  Vector3 StartPoint;
  public float HipFactor;
  public bool MoveOnYAxis;
  
  void Start () 
  {
    int i = 0;
    // Get the points based on the list of transforms
    if (ParentHolder)
    {
      // Children of ParentHolder replace any transforms assigned by hand, in their hierarchy
      // order.
      TransformList = new Transform[ParentHolder.childCount];
      i = 0;
      foreach (Transform point in ParentHolder)
      {    
        TransformList[i] = point;
        i++;
      }
    }
    // Throws if TransformList is null, since nothing above fills it when ParentHolder is not set.
    if (TransformList.Length > 0)
    {
      PointList = new Vector3[TransformList.Length];
      i = 0;
      foreach (Transform point in TransformList)
      {    
        PointList[i] = point.position;
        i++;
      }  
    }
    // Create all the avaiable segments
    Segments = new Vector4[PointList.Length];
    i = 0;
    foreach (Vector3 point in PointList)
    {    
      // Catch the next array position
      int nextIndex = i + 1;
      if (nextIndex >= PointList.Length)
      {
        // The last point links back to the first, so the path is always a closed loop.
        nextIndex = 0;
      }
      Segments[i] = new Vector4(point.x, point.z, PointList[nextIndex].x, PointList[nextIndex].z);
      i++;
    }
    // Set the start point
    SegmentIndex = StartSegment;
    // StartSegment must lie within 0..number of points - 1, or this indexing throws.
    CurrentSegment = Segments[SegmentIndex];
    // Calculate the size of the patch
    GetPatchSize();
    // Fit the object's position in a segment position
    transform.position = new Vector3(CurrentSegment.x, transform.position.y, CurrentSegment.y);
    // Set up the patch direction
    SetPatchDirection();
  }

  void Update ()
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
    // Increase the position based on the direction
    PatchPosition += Speed * SpeedDirections.x * CwFactor * HipFactor * Time.deltaTime;
    // Correct the segment based on patch
    FixPatch();
    // Check if is necessary change the segment
    CheckLimits();
  }

  // Get the size of a Patch based on width, height and hipotenuse
  void GetPatchSize()
  {
    float width = Mathf.Abs (CurrentSegment.z - CurrentSegment.x);
    float height = Mathf.Abs (CurrentSegment.w - CurrentSegment.y);

    // Inclination of line
    MoveOnYAxis = (width == 0);
    // A segment with no X extent is driven along Z instead, with PatchSize.x as the X-per-Z slope.
    if (MoveOnYAxis)
    {
      if (height == 0)
      {
        // Guards against dividing by zero when both ends are the same point.
        height = 1;
      }
      PatchSize.x = width / height;
      // Increase factor
      HipFactor = height / Mathf.Sqrt (Mathf.Pow (width, 2) + Mathf.Pow (height,2));
    }
    else
    {
      if (width == 0)
      {
        width = 1;
      }
      PatchSize.y = height / width;
      // Increase factor
      HipFactor = width / Mathf.Sqrt (Mathf.Pow (width, 2) + Mathf.Pow (height,2));
    }
  }

  // Set up the patch direction based on the current segment
  void SetPatchDirection()
  {
    // Wherer the z position is increasing (or X position when MoveOnYAxis)
    if ((!MoveOnYAxis && CurrentSegment.x < CurrentSegment.z) || (MoveOnYAxis && CurrentSegment.y < CurrentSegment.w))
    {
      // Clockwise
      if (!AntiClockwise)
      {
        // The last argument picks which end LimitPoints and ClockwiseLimitDirection are built
        // from; see FillPatch.
        FillPatch(0, new Vector3(CurrentSegment.x, CurrentSegment.y), new Vector4(1, 0, 1, 1), 1);
      }
      // Anticlockwise
      else
      {
        FillPatch(3, new Vector3(CurrentSegment.z, CurrentSegment.w), new Vector4(-1, 0, -1, -1), 1);
      }
    }
    // Wherer the z position is decreasing (or X position when MoveOnYAxis)
    else
    {
      // Clockwise
      if (!AntiClockwise)
      {
        FillPatch(1, new Vector3(CurrentSegment.x, CurrentSegment.y), new Vector4(-1, 0, 1, -1), 0);
      }
      // Anticlockwise
      else
      {
        FillPatch(2, new Vector3(CurrentSegment.z, CurrentSegment.w), new Vector4(1, 0, -1, 1), 0);
      }
    }
    // Set the Y modifier
    if (!MoveOnYAxis)
    {
			// SpeedDirections.y carries the sign of the cross-axis change, which FixPatch
			// multiplies with the slope.
			if (CurrentSegment.y < CurrentSegment.w)
			{
				SpeedDirections.y = 1;
			}
			else
			{
				SpeedDirections.y = -1;
			}
    }
    else
    {
			if (CurrentSegment.x < CurrentSegment.z)
			{
				SpeedDirections.y = 1;
			}
			else
			{
				SpeedDirections.y = -1;
			}
    }
  }

  // Fill the patch information
  void FillPatch(int direction, Vector3 startpoint, Vector4 speedDirections, int lpointsAndcwlDirectionsType)
  {
    DirectionIndex = direction;
    StartPoint = startpoint;
    SpeedDirections = speedDirections;
    // LTR
    if (lpointsAndcwlDirectionsType == 0)
    {
      LimitPoints = new Vector4(CurrentSegment.z, CurrentSegment.w, CurrentSegment.x, CurrentSegment.y);
      // In ClockwiseLimitDirection, x and y are the CwFactor that triggers each limit test, and z
      // and w go to ModifySegment, where a value below 0.5 steps back and anything else steps
      // forward.
      ClockwiseLimitDirection = new Vector4(1, -1, 1, 0);
    }
    // RTL
    else
    {
      LimitPoints = new Vector4(CurrentSegment.x, CurrentSegment.y, CurrentSegment.z, CurrentSegment.w);
      ClockwiseLimitDirection = new Vector4(-1, 1, 0, 1);
    }
  }

  // Set the limit modifier on Y axis
  void SetLimitDirectionsY()
  {
    if (SpeedDirections.y > 0)
    {
      if (CurrentSegment.y < CurrentSegment.w)
      {
        LimitPointsY = new Vector4();
      }
    }
    else
    {
      LimitPointsY = new Vector4();
    }
  }

  // Verify if is necessary change the segment when the object is on the limit
  void CheckLimits ()
  {
    // Decreasing area
    if (!MoveOnYAxis)
    {
      // Verify clockwise
      if (transform.position.x < LimitPoints.x && CwFactor == ClockwiseLimitDirection.x)
      {
        ModifySegment(ClockwiseLimitDirection.z);
      }
      // Verify anticlockwise
      else if (transform.position.x > LimitPoints.z && CwFactor == ClockwiseLimitDirection.y)
      {
        ModifySegment(ClockwiseLimitDirection.w);
      }
    }
    // Increasing area
    else
    {
      // Verify clockwise
      if (transform.position.z < LimitPoints.y && CwFactor == ClockwiseLimitDirection.x)
      {
        ModifySegment(ClockwiseLimitDirection.z);
      }
      // Verify anticlockwise
      else if (transform.position.z > LimitPoints.w && CwFactor == ClockwiseLimitDirection.y)
      {
        ModifySegment(ClockwiseLimitDirection.w);
      }
    }
  }

  void ModifySegment (float direction)
  {
    // Go back
    if (direction < 0.5f)
    {
      // The object is snapped to the segment end it reached before switching, so the new segment
      // starts exactly at its start point.
      transform.position = new Vector3(CurrentSegment.x, transform.position.y, CurrentSegment.y);
      SegmentIndex--;
    }
    // Go next
    else
    {
      transform.position = new Vector3(CurrentSegment.z, transform.position.y, CurrentSegment.w);
      SegmentIndex++;
    }
    // The position along the segment is measured again from the new StartPoint.
    PatchPosition = 0;
    // Check if the index is out of array
    if (SegmentIndex < 0)
    {
      // The segment index wraps in both directions to follow the closed loop.
      SegmentIndex = Segments.Length - 1;
    }
    if (SegmentIndex > Segments.Length - 1)
    {
      SegmentIndex = 0;
    }
    // Save the current segment
    CurrentSegment = Segments[SegmentIndex];
    // Get the new Patch Height
    GetPatchSize();
    // Setup the direction
    SetPatchDirection();
  }

  // Correct the position of object based on patch direction
  void FixPatch()
  {
    // Save the position
    Vector3 currentPosition = transform.position;
    // Y
    if (!MoveOnYAxis)
    {
      // The cross-axis coordinate is the distance along the main axis times the slope, so the
      // object stays on the straight line between the two points.
      currentPosition.z = StartPoint.y + PatchPosition * PatchSize.y * SpeedDirections.y * SpeedDirections.w;
      currentPosition.x = StartPoint.x + PatchPosition * SpeedDirections.z;
    }
    // X
    else
    {
      currentPosition.x = StartPoint.x + PatchPosition * PatchSize.x * SpeedDirections.y * SpeedDirections.w;
      currentPosition.z = StartPoint.y + PatchPosition * SpeedDirections.z;
    }
    // Set the position
    transform.position = currentPosition;
  }
}
