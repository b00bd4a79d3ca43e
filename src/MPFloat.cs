/*
 * Makes a platform that bobs vertically around its start height and damps to rest, while it can
 * also slide back and forth on x and z. Every move is applied once per TimeToMove step and passed
 * to the base class rider and collision checks.
 */
using UnityEngine;

public class MPFloat : MovingPlatform
{
    public float impforce = 0.5f;
    public override void Start()
    {
        Index = 1;
        base.Start();
    }
    public override void LateUpdate()
    {
        CurrentTimeToMove += Time.deltaTime;
        if (CurrentTimeToMove >= TimeToMove)
        {
            // Bobbing runs only while NormalSpeedDirections.y is negative, and setting it to zero
            // at rest stops it for good. SpeedDirections.y starts equal to it, so the platform
            // first sinks and then impforce turns it back up.
            if(NormalSpeedDirections.y < 0)
            {
                if (Position.y <= StartPosition.y)
                {
                    SpeedDirections.y += impforce;
                    Position.y += SpeedDirections.y;
                    if (Position.y > StartPosition.y)
                    {
                        // On each crossing of the start height the speed is divided by 1.5 and
                        // truncated toward zero, so the check below can pass only at zero. For
                        // example, 1.2 / 1.5 = 0.8 truncates to 0 and the platform snaps to rest,
                        // while 3 becomes 2 and it keeps bobbing.
                        SpeedDirections.y /= 1.5f;
                        SpeedDirections.y = (int)SpeedDirections.y;
                        if (Mathf.Abs(SpeedDirections.y) <= 0.5f)
                        {
                            NormalSpeedDirections.y = 0;
                            Position.y = StartPosition.y;
                        }
                    }
                    
                }
                else if (Position.y > StartPosition.y)
                {
                    SpeedDirections.y -= impforce;
                    Position.y += SpeedDirections.y;
                    if (Position.y <= StartPosition.y)
                    {
                        SpeedDirections.y /= 1.5f;
                        SpeedDirections.y = (int)SpeedDirections.y;
                        if (Mathf.Abs(SpeedDirections.y) <= 0.5f)
                        {
                            NormalSpeedDirections.y = 0;
                            Position.y = StartPosition.y;
                        }
                    }
                    
                }
            }
            CheckObjectCollisionY();
            // Moves a fixed amount per step, not per second, and bounces between StartPosition ±
            // Distance on each axis.
            if (SpeedDirections.x != 0)
            {
                Position.x += SpeedDirections.x;
                if (Position.x > StartPosition.x + Distance.x)
                {
                    Position.x = StartPosition.x + Distance.x;
                    SpeedDirections.x *= -1;
                }
                else if (Position.x < StartPosition.x - Distance.x)
                {
                    Position.x = StartPosition.x - Distance.x;
                    SpeedDirections.x *= -1;
                }
                CheckObjectCollisionX();
            }
            if (SpeedDirections.z != 0)
            {
                Position.z = Position.z + SpeedDirections.z;
                if (Position.z > StartPosition.z + Distance.z)
                {
                    Position.z = StartPosition.z + Distance.z;
                    SpeedDirections.z *= -1;
                }
                else if (Position.z < StartPosition.z - Distance.z)
                {
                    Position.z = StartPosition.z - Distance.z;
                    SpeedDirections.z *= -1;
                }
                CheckObjectCollisionZ();
            }
            transform.position = Position;
            CurrentTimeToMove = 0;
        }
    }
}
