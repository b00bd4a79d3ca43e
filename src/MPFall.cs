/*
 * Shakes a platform while something rides it and then drops it. Each TimeToMove step does one of
 * three things: it jitters the platform around its start while counting shake time, lowers it once
 * TimeToFall has passed, or resets it when nothing is on it or it has dropped below -10.
 */
using UnityEngine;

public class MPFall : MovingPlatform
{
    public float TimeToFall,CurrentTimeToFall;
    public override void Start()
    {
        Index = 2;
        base.Start();
    }
    public override void LateUpdate()
    {
        CurrentTimeToMove += Time.deltaTime;
        if (CurrentTimeToMove>= TimeToMove)
        {
            // Drops by NormalSpeedDirections.y per step, not per second, so a positive value makes
            // it fall.
            if (CurrentTimeToFall > TimeToFall)
            {
                Position.y -= NormalSpeedDirections.y;
                if (Position.y < -10)
                {
                    Position = StartPosition;
                    DetachTopObjects();
                    CurrentTimeToFall = 0;
                }
                CheckObjectCollisionY();
            }
            else if (TopObjects > 0)
            {
                Position = StartPosition;
                // The integer Random.Range excludes its maximum, so each offset is -2 to 2.
                Position.x += Random.Range(-2, 3);
                CheckObjectCollisionX();
                Position.z += Random.Range(-2, 3);
                CheckObjectCollisionZ();
                CurrentTimeToFall += TimeToMove;
            }
            else
            {
                Position = StartPosition;
                CurrentTimeToFall = 0;
            }
            transform.position = Position;
            CurrentTimeToMove -= TimeToMove;
        }
    }
}
