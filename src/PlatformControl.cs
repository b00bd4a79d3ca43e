/*
 * Spatial index for static platforms. Awake makes a 3D grid of buckets over StageSize in QuadSize
 * steps. It turns each child of PlatformHolder into a Platform with its centre and half extents,
 * creates a MovingPlatformGroup per type-7 platform from the MPGroupRef template, and lists each
 * platform in every bucket its padded box overlaps. MovingPlatform children of
 * MovingPlatformHolder are collected and linked back to this controller, and the template is
 * destroyed at the end.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformControl : MonoBehaviour
{
    public Vector3 StageSize;
    /// <summary>
    /// Bucket edge per axis; bucket counts are StageSize / QuadSize truncated, so 1000 / 200 gives
    /// 5.
    /// </summary>
    public Vector3 QuadSize;
    /// <summary>
    /// Filled in Awake after the buckets are built.
    /// </summary>
    public Vector3 HalfQuadSize;
    /// <summary>
    /// Padding around each platform when choosing buckets, so a platform is also listed in buckets
    /// it nearly touches.
    /// </summary>
    public float QuadBorderSize;

    public List<Platform> PlatformList;

    public Transform PlatformHolder;
    /// <summary>
    /// Indexed [x][y][z], with bucket 0 starting at world 0 on each axis.
    /// </summary>
    public List<Platform>[][][] PlatformQuads;


    public List<MovingPlatform> MovingPlatformsList;
    public Transform MovingPlatformHolder;

    public List<MovingPlatformGroup> MovingPlatformGroups;
    public MovingPlatformGroup MPGroupRef;
    
    private void Awake()
    {
        // The template's lists are set before FillQuads clones it.
        MPGroupRef.MovingPlatformsList = new List<MovingPlatform>();
        MPGroupRef.PObjectsList = new List<PhysicObject>();

        // If StageSize is smaller than QuadSize on an axis, that dimension has length 0.
        PlatformQuads = new List<Platform>[(int)(StageSize.x / QuadSize.x)][][];

        for (int i = 0; i < PlatformQuads.Length; i++)
        {
            PlatformQuads[i] = new List<Platform>[(int)(StageSize.y / QuadSize.y)][];

            for (int j = 0; j < PlatformQuads[i].Length; j++)
            {
                PlatformQuads[i][j] = new List<Platform>[(int)(StageSize.z / QuadSize.z)];

                for (int k = 0; k < PlatformQuads[i][j].Length; k++)
                {
                    PlatformQuads[i][j][k] = new List<Platform>();
                }
            }
        }

        FillQuads();
        FillMovingPlatformGroup();

        HalfQuadSize = QuadSize * 0.5f;

        // The template goes only after all its clones exist.
        Destroy(MPGroupRef.gameObject);
    }

    void FillMovingPlatformGroup()
    {
        MovingPlatform TempChild;

        foreach (Transform child in MovingPlatformHolder)
        {
            TempChild = child.GetComponent<MovingPlatform>();
            TempChild.PCREf = this;
            MovingPlatformsList.Add(TempChild);
        }
    }

    //Sort new platforms in the quads
    void FillQuads()
    {
        //Temp vars
        Vector3Int TempInt = Vector3Int.zero;
        Vector3Int TempInt2 = Vector3Int.zero;

        PlatformList = new List<Platform>();

        int Type = 0;
        int Index = 0;

        //Recive a new Platform from the List
        foreach (Transform child in PlatformHolder)
        {
            PlatformInfo TempPlatInfo = child.GetComponent<PlatformInfo>();

            // Reset per child, so one without PlatformInfo becomes type 0 with index 0.
            Type = 0;
            Index = 0;
            if (TempPlatInfo)
            {
                Type = TempPlatInfo.Type;
                Index = TempPlatInfo.Index;
            }

            // Size holds half of the child's localScale.
            Platform TempPlat = new Platform(child.transform.position, child.localScale * 0.5f,Type,Index);

            print(TempPlat.Index);

            if (TempPlat.Type == 7)
            {
                // A type-7 platform's Index is replaced by its group's position in
                // MovingPlatformGroups.
                TempPlat.Index = MovingPlatformGroups.Count;

                //Create a group for this platform
                MovingPlatformGroup TempMPG = Instantiate(MPGroupRef);
                TempMPG.name = "MovingPlatform" + TempPlat.Index;
                TempMPG.PlatformRef = TempPlat;
                TempMPG.transform.SetParent(transform);
                MovingPlatformGroups.Add(TempMPG);
            }

            PlatformList.Add(TempPlat);
        }

        print(PlatformList.Count);

        foreach (Platform CurPlatform in PlatformList)
        {
            // Bucket range on x: centre 450, half size 60, border 10 and QuadSize 200 give (380 /
            // 200) = 1 to (520 / 200) = 2. The int cast truncates toward zero.
            TempInt.x = (int)((CurPlatform.Position.x - CurPlatform.Size.x - QuadBorderSize) / QuadSize.x);
            TempInt2.x = (int)((CurPlatform.Position.x + CurPlatform.Size.x + QuadBorderSize) / QuadSize.x);
            if (TempInt.x < 0)
            {
                TempInt.x = 0;
            }
            // Clamps onto the last bucket; a platform wholly past the grid gets a start above the
            // clamped end, so the loops add it nowhere.
            if (TempInt2.x >= PlatformQuads.Length)
            {
                TempInt2.x = PlatformQuads.Length - 1;
            }

            TempInt.y = (int)((CurPlatform.Position.y - CurPlatform.Size.y - QuadBorderSize) / QuadSize.y);
            TempInt2.y = (int)((CurPlatform.Position.y + CurPlatform.Size.y + QuadBorderSize) / QuadSize.y);
            if (TempInt.y < 0)
            {
                TempInt.y = 0;
            }
            if (TempInt2.y >= PlatformQuads[0].Length)
            {
                TempInt2.y = PlatformQuads[0].Length - 1;
            }

            TempInt.z = (int)((CurPlatform.Position.z - CurPlatform.Size.z - QuadBorderSize) / QuadSize.z);
            TempInt2.z = (int)((CurPlatform.Position.z + CurPlatform.Size.z + QuadBorderSize) / QuadSize.z);
            if (TempInt.z < 0)
            {
                TempInt.z = 0;
            }
            if (TempInt2.z >= PlatformQuads[0][0].Length)
            {
                TempInt2.z = PlatformQuads[0][0].Length - 1;
            }

            // Inclusive ranges, so the platform is added to every bucket in the box.
            for (int XPos = TempInt.x; XPos <= TempInt2.x; XPos++)
            {
                for (int YPos = TempInt.y; YPos <= TempInt2.y; YPos++)
                {
                    for (int ZPos = TempInt.z; ZPos <= TempInt2.z; ZPos++)
                    {
                        PlatformQuads[XPos][YPos][ZPos].Add(CurPlatform);
                    }
                }
            }
        }
    }
}
