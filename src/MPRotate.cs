using UnityEngine;

public class MPRotate : MovingPlatform
{
    public Vector3 CenterPoint;
    /// <summary>
    /// Angle in radians: Cos and Sin take radians, yet the wrap is at 360, so the angle runs far
    /// past a single turn before it resets.
    /// </summary>
    public float CurrentPoint;
    /// <summary>
    /// Separate x and y radii trace an ellipse in the x-y plane; z stays at its start value.
    /// </summary>
    public Vector2 Radius;
    public override void Start()
    {
        Index = 0;
        base.Start();
    }
    public override void LateUpdate()
    {
        Position.x = CenterPoint.x + Mathf.Cos(CurrentPoint) * Radius.x;
        CheckObjectCollisionX();
        Position.y = CenterPoint.y + Mathf.Sin(CurrentPoint) * Radius.y;
        CheckObjectCollisionY();
        CurrentPoint += Time.deltaTime;
        if(CurrentPoint > 360)
        {
            CurrentPoint = CurrentPoint - 360;
        }
        else if(CurrentPoint < 0)
        {
            CurrentPoint = 360 + CurrentPoint;
        }
        transform.position = Position;
        CurrentTimeToMove -= TimeToMove;
    }
}
