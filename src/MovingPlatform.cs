/*
 * Moves a platform box along x, z and y and keeps physic objects consistent with it. Start finds
 * the MovingPlatformGroup whose Platform box overlaps this one. Each axis move is followed by a
 * pass over that group's objects, which carries riders along by their stored offset and lets every
 * other object resolve its collision against the new position. DetachTopObjects releases riders,
 * and subclasses replace LateUpdate but reuse these checks.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovingPlatform : MonoBehaviour
{
    /// <summary>
    /// Distance is the half-range on each axis around StartPosition. NormalSpeedDirections is the
    /// configured velocity, copied to SpeedDirections in Start, whose signs flip at each bound.
    /// </summary>
    public Vector3 Distance,NormalSpeedDirections,SpeedDirections;
    public int Index;
    public Vector3 Position;
    public Vector3 Size;
    protected Vector3 StartPosition;

    public float TimeToMove,CurrentTimeToMove;

    public List<PhysicObject> PObjectList;
    public int TopObjects;
    Vector3 PoDistance;
    public MovingPlatformGroup MPGroupRef;
    public PlatformControl PCREf;
    MeshRenderer mr;
    public bool GoToStartPosition;
    /// <summary>
    /// Tint per Index, which must be 0 to 2; MPRotate, MPFloat and MPFall pick 0, 1 and 2.
    /// </summary>
    public static Color[] Colors = new Color[3] { Color.red, Color.green, Color.blue };

    public virtual void Start()
    {
        Position = transform.position;
        StartPosition = Position;
        // Size holds half-extents, matching the overlap test in SetMPlatformGroup.
        Size = transform.localScale * 0.5f;
        SpeedDirections = NormalSpeedDirections;
        // Needs PCREf set; MPGroupRef is assigned here only when a group's platform overlaps this
        // box.
        SetMPlatformGroup(PCREf);

        mr = GetComponent<MeshRenderer>();
        mr.material.SetColor("_TintColor", Colors[Index]);
    }
    public virtual void LateUpdate()
    {
        CurrentTimeToMove += Time.deltaTime;
        if (CurrentTimeToMove>=-1)
        {
            if (TopObjects>=0)
            {
                if (SpeedDirections.x != 0)
                {
                    // Here speed is in units per second, while the subclasses move a fixed amount
                    // per TimeToMove step.
                    Position.x += SpeedDirections.x * Time.deltaTime;
                    if (Position.x > StartPosition.x + Distance.x)
                    {
                        // With GoToStartPosition set, passing either x bound snaps back to the
                        // start and drops riders instead of reversing; z and y always reverse.
                        if (!GoToStartPosition)
                        {
                            Position.x = StartPosition.x + Distance.x;
                            SpeedDirections.x *= -1;
                        }
                        else
                        {
                            Position.x = StartPosition.x;
                            DetachTopObjects();
                        }
                    }
                    else if (Position.x < StartPosition.x - Distance.x)
                    {
                        if (!GoToStartPosition)
                        {
                            Position.x = StartPosition.x - Distance.x;
                            SpeedDirections.x *= -1;
                        }
                        else
                        {
                            Position.x = StartPosition.x;
                            DetachTopObjects();
                        }
                    }
                    // Each axis is checked right after its own move, so pushes and rider moves
                    // happen x first, then z, then y.
                    CheckObjectCollisionX();
                }
                if (SpeedDirections.z != 0)
                {
                    Position.z = Position.z + SpeedDirections.z * Time.deltaTime;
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
                if (SpeedDirections.y != 0)
                {
                    Position.y += SpeedDirections.y * Time.deltaTime;
                    if (Position.y > StartPosition.y + Distance.y)
                    {
                        Position.y = StartPosition.y + Distance.y;
                        SpeedDirections.y *= -1;
                    }
                    else if (Position.y < StartPosition.y - Distance.y)
                    {
                        Position.y = StartPosition.y - Distance.y;
                        SpeedDirections.y *= -1;
                    }
                    CheckObjectCollisionY();
                }

            }
            transform.position = Position;
            CurrentTimeToMove = 0;
        }
    }
    /// <summary>
    /// Only objects in this platform's group are looked at, and TopObjects drops by one for each
    /// rider released.
    /// </summary>
    public void DetachTopObjects()
    {
        foreach(PhysicObject po in MPGroupRef.PObjectsList)
        {
            if(po.CurrentMPlatform == this)
            {
                po.CurrentMPlatform = null;
                TopObjects--;
            }
        }
    }
    protected void CheckObjectCollisionX()
    {
        print(MPGroupRef.PObjectsList.Count);
        
        foreach (PhysicObject po in MPGroupRef.PObjectsList)
        {
            print("xset2");
            // Riders are placed at the platform position plus their MPlatformDistance offset.
            // Every other object is handed this platform for CheckMPXCollisions and then runs
            // CheckPXCollisions.
            if (po.CurrentMPlatform == this)
            {
                print("xset");
                po.SetXPosition(Position.x + po.MPlatformDistance.x);
            }
            else
            {
                po.CheckMPXCollisions(this);
                po.CheckPXCollisions();
            }
        }
    }
    protected void CheckObjectCollisionZ()
    {
        foreach (PhysicObject po in MPGroupRef.PObjectsList)
        {
            if (po.CurrentMPlatform == this)
            {
                po.SetZPosition(Position.z + po.MPlatformDistance.z);
            }
            else
            {
                po.CheckMPZCollisions(this);
                po.CheckPZCollisions();
            }
        }
    }
    protected void CheckObjectCollisionY()
    {
        foreach (PhysicObject po in MPGroupRef.PObjectsList)
        {
            if (po.CurrentMPlatform == this)
            {
                po.SetYPosition(Position.y + po.MPlatformDistance.y);
            }
            else
            {
                    po.CheckMPYCollisions(this);
                    po.CheckPYCollisions();
            }
        }
    }
    public Vector3 SetPhysicObject(PhysicObject po)
    {
        // Uses transform.position, which matches Position after each LateUpdate writes it back.
        return po.Position - transform.position;
    }
    public void SetMPlatformGroup(PlatformControl pc)
    {
        foreach (MovingPlatformGroup mpg in pc.MovingPlatformGroups)
        {
            Platform p = mpg.PlatformRef;
            // Axis-aligned box overlap using half sizes and a strict less-than: half sizes 5 and 1
            // overlap at a center gap of 5.9 but not at 6. A platform overlapping several groups
            // joins each list, yet MPGroupRef ends up as the last one.
            if (Mathf.Abs(p.Position.x - Position.x) < p.Size.x + Size.x)
            {
                if (Mathf.Abs(p.Position.z - Position.z) < p.Size.z + Size.z)
                {
                    if (Mathf.Abs(p.Position.y - Position.y) < p.Size.y + Size.y)
                    {
                        mpg.MovingPlatformsList.Add(this);
                        MPGroupRef = mpg;
                    }
                }
            }
        }
    }
}
public class MovingPlatformGroup : MonoBehaviour
{
    public Platform PlatformRef;
    public List<MovingPlatform> MovingPlatformsList;
    public List<PhysicObject> PObjectsList;
}
