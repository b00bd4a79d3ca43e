/*
 * A maze wall block with one of six tint types that can be pushed, recolored or removed. Move
 * frees the wall's cell in MC.Cells and starts a slide. Update then carries the wall cell by cell
 * until the next cell is blocked and marks the cell it stops in with 1. A stop, a blocked move and
 * a deletion each spawn a ColorColider copy carrying the current Type.
 */
using UnityEngine;

public class WallC : MonoBehaviour
{
    public Vector2Int MazeIndex;
    public MazeCreator MC;
    public int HaveItem;
    public GameObject Item;
    public GameObject CColRef;
    public int Type;
    public Vector3 MoveAxis;
    public Vector3 StartPosition;
    public float PatchSize;
    public float MoveSpeed;
    public bool Destroied;

    // Start is called before the first frame update
    void Start()
    {
        Type = Random.Range(0, 6);

        // The shared MPB gets this wall's color just before it is applied, so each wall is drawn
        // with its own tint.
        MC.MPB.SetColor("_TintColor", MazeCreator.Colors[Type]);
        GetComponent<MeshRenderer>().SetPropertyBlock(MC.MPB);
    }

    // Update is called once per frame
    void Update()
    {
        // A deleted wall stops sliding, so it never marks a cell it will not stay in.
        if(MoveAxis != Vector3.zero && !Destroied)
        {
            transform.Translate(MoveAxis * MoveSpeed * Time.deltaTime);
            PatchSize += MoveSpeed * Time.deltaTime;

            // Past 50 units the wall is snapped onto the exact next cell before that cell's
            // neighbour is checked, which keeps it on the grid.
            if(PatchSize > 50)
            {
                transform.position = StartPosition + MoveAxis * 50;

                if (!CheckWall(MoveAxis.x, MoveAxis.z))
                {
                    int xr = (int)(transform.position.x / 50);
                    int zr = (int)(transform.position.z / 50);
                    // Marks the truncated cell of the snapped position: (150, y, 250) marks
                    // [3][5].
                    MC.Cells[xr][zr] = 1;

                    MazeIndex = new Vector2Int(xr, zr);

                    MoveAxis = Vector3.zero;

                    InstantiateColorColider();
                }
                else
                {
                    StartPosition = transform.position;
                    PatchSize = 0;
                }
            }
        }

        if(Destroied)
        {
            // Shrinks by 100 scale units per second, so a wall of scale 50 is gone in half a
            // second.
            transform.localScale -= new Vector3(100, 100, 100) * Time.deltaTime;

            if(transform.localScale.x < 0)
            {
                transform.localScale = Vector3.zero;
                Destroy(gameObject);
            }
        }
    }

    public void Delete()
    {
        MC.Cells[MazeIndex.x][MazeIndex.y] = 0;

        Destroied = true;

        // A negative HaveItem means the wall hides an item whose Index is its magnitude. For
        // example, -3 spawns item 3 25 units above the wall.
        if(HaveItem < 0)
        {
            GameObject ItemCloneRef;
            MazeItem MIScript;
            ItemCloneRef = Instantiate(Item, transform.position + new Vector3(0, 25, 0), Item.transform.rotation);
            MIScript = ItemCloneRef.GetComponent<MazeItem>();
            ItemCloneRef.SetActive(true);
            MIScript.Index = HaveItem * -1;
            MIScript.MC = MC;
        }

        InstantiateColorColider();
    }

    public void Move(float x, float z)
    {
        MoveAxis = new Vector3(x, 0, z);

        // If the next cell is blocked at once, the wall keeps its cell marked and only spawns the
        // collider.
        if(!CheckWall(MoveAxis.x, MoveAxis.z))
        {
            MoveAxis = Vector3.zero;

            InstantiateColorColider();
        }
        else
        {
            MC.Cells[MazeIndex.x][MazeIndex.y] = 0;

            StartPosition = transform.position;
            PatchSize = 0;
        }
    }

    public void ModifyType()
    {
        Type += 1;

        // Types cycle from 0 to 5 and wrap, the same range Random.Range(0, 6) gives in Start.
        if (Type > 5)
        {
            Type = 0;
        }

        MC.MPB.SetColor("_TintColor", MazeCreator.Colors[Type]);
        GetComponent<MeshRenderer>().SetPropertyBlock(MC.MPB);
    }

    bool CheckWall(float x, float z)
    {
        int xr = (int)(transform.position.x / 50) + (int)x;
        int zr = (int)(transform.position.z / 50) + (int)z;

        if(xr < MC.Cells.Length && xr > -1 && zr < MC.Cells[0].Length && zr > -1)
        {
            if (MC.Cells[xr][zr] == 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    void InstantiateColorColider()
    {
        GameObject TempCCol;
        TempCCol = Instantiate(CColRef, transform.position, Quaternion.identity);
        TempCCol.SetActive(true);
        TempCCol.GetComponent<ColorColider>().Type = Type;
    }
    
}
