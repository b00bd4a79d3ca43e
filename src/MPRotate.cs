using UnityEngine;

public class MPRotate : MovingPlatform
{
    public Vector3 CenterPoint;
    /// <summary>
    /// Angle in radians, as Cos and Sin take it; it wraps after each whole turn of 2π.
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
        if(CurrentPoint > Mathf.PI * 2)
        {
            CurrentPoint = CurrentPoint - Mathf.PI * 2;
        }
        else if(CurrentPoint < 0)
        {
            CurrentPoint = Mathf.PI * 2 + CurrentPoint;
        }
        transform.position = Position;
        CurrentTimeToMove -= TimeToMove;
    }
}
