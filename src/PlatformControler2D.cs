/*
 * Sorts platforms into a grid of cells at startup so each cell holds the platforms near it. Awake
 * sizes the grid by dividing StageSize by QuadSize. FillQuads then adds each platform to every
 * cell that its extent overlaps. That extent is Position plus or minus Size, widened by
 * QuadBorderSize. HalfQuadSize is set only after filling.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformControler2D : MonoBehaviour
{
    public Vector2 StageSize;
    public Vector2 QuadSize;

    Vector2 HalfQuadSize;

    public float QuadBorderSize; // Generally Player radius

    [HideInInspector]
    public List<Platform> PlatformList;

    public List<Platform>[][] PlatformQuads; // X, Y

    public List<MovingPlatform> MovingPlatformsList; // these are lazy and so don't need to be in a spatial map

    public Transform MovingPlatformHolder; // only here so that they aren't cluttering scene lookout

    public List<MovingPlatformGroup> MovingPlatformGroups;

    public MovingPlatformGroup MPGroupRef;

    void Awake()
    {
        // The cell count truncates. For example, StageSize.x 100 with QuadSize.x 30 gives 3
        // columns.
        PlatformQuads = new List<Platform>[(int)(StageSize.x / QuadSize.x)][];

        for (int i = 0; i < PlatformQuads.Length; i++)
        {
            PlatformQuads[i] = new List<Platform>[(int) (StageSize.y / QuadSize.y)];

            for(int j=0; j < PlatformQuads[i].Length; j++)
            {
                PlatformQuads[i][j] = new List<Platform>();
            }
        }

        FillQuads();

        HalfQuadSize = QuadSize * 0.5f;

    }

    void FillQuads()
    {
        Vector3Int Start = Vector3Int.zero;
        Vector3Int End = Vector3Int.zero;

        print(PlatformList.Count);

        foreach (Platform plat in PlatformList)
        {
            // With Position.x 10, Size.x 2, border 1 and QuadSize.x 5, Start is 1 and End is 2, so
            // the platform lands in columns 1 and 2.
            Start.x = (int)((plat.Position.x - plat.Size.x - QuadBorderSize) / QuadSize.x);
            End.x = (int)((plat.Position.x + plat.Size.x + QuadBorderSize) / QuadSize.x);
            if (Start.x < 0)
                Start.x = 0;
            // Overhang past the stage's far edge is put in the last column.
            if (End.x >= PlatformQuads.Length)
                End.x = PlatformQuads.Length - 1;

            Start.y = (int)((plat.Position.y - plat.Size.y - QuadBorderSize) / QuadSize.y);
            End.y = (int)((plat.Position.y + plat.Size.y + QuadBorderSize) / QuadSize.y);
            if (Start.y < 0)
                Start.y = 0;
            // Column 0's row count stands for every column, since Awake gives each column the same
            // number of rows.
            if (End.y >= PlatformQuads[0].Length)
                End.y = PlatformQuads[0].Length - 1;

            for(int i=Start.x; i<= End.x; i++)
            {
                for (int j = Start.y; j <= End.y; j++)
                {
                    // A platform spanning several cells is added to each of them, so one platform
                    // can appear in many lists.
                    PlatformQuads[i][j].Add(plat);
                }
            }

        }
    }
}
