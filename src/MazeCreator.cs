/*
 * Builds a grid maze whenever Generate is set: in Awake, and on each press of A. It clears all
 * children and rebuilds Cells. The player goes on a random cell with the portal on the same spot,
 * ten items go on other free cells, and enemies are scaled by Stage and kept away from the player.
 * Walls go on random free cells and on every item cell, and each such wall receives its item
 * number. Each build ends by setting the static Pause flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MazeCreator : MonoBehaviour
{
    /// <summary>
    /// A zero on either axis leaves no cell to index when placing the player.
    /// </summary>
    public Vector2Int CellCount = new Vector2Int(1, 1);
    public Vector3 StartPosition = new Vector3(0, 0, 0);
    /// <summary>
    /// World distance between cell centres: cell (i, j) sits at StartPosition plus (i * CellSize,
    /// prefab y, j * CellSize).
    /// </summary>
    public float CellSize = 50;

    public bool Generate;

    public GameObject PlayerInstance;
    public GameObject PortalInstance;
    public GameObject ItemInstance;
    public GameObject[] WallInstances;

    //Corner fill
    public bool FillCorners;

    public GameObject[] EnemyInstances;
    public int[] EnemiesRandomAmount;
    /// <summary>
    /// A free cell gets a wall when Random.Range(0, WallRandomAmount) &lt; 1, so a value of 3 walls
    /// roughly a third of them.
    /// </summary>
    public float WallRandomAmount;
    /// <summary>
    /// Base enemy count, multiplied by Stage on each build.
    /// </summary>
    public float EnemyRandomAmount;
    public int EnemyRange;


    /// <summary>
    /// Cell codes: 0 is empty, 1 wall, 2 enemy, 3 player, and -1 to -10 an item waiting for its
    /// wall.
    /// </summary>
    public int[][] Cells;

    /// <summary>
    /// Static, so it is shared by every instance and outlives scene loads.
    /// </summary>
    public static int Stage = 1;

    public static bool Pause;
    /// <summary>
    /// Ten item counters; ItemUI reads entry Type - 1.
    /// </summary>
    public int[] Itens;
    public int ItemCount;
    public Color[] PColors;
    /// <summary>
    /// Static palette, overwritten in Awake from PColors with alpha forced to 1; PColors needs at
    /// least six entries.
    /// </summary>
    public static Color[] Colors = new Color[]
{
        Color.red,
        Color.yellow,
        Color.green,
        Color.blue,
        Color.magenta,
        Color.white
};

    public MaterialPropertyBlock MPB;


    void Awake()
    {
        // Ensures the first Update builds a maze.
        Generate = true;

        Itens = new int[10];
        ItemCount = 0;

        for (int i = 0; i < 6; i++)
        {
            Colors[i] = PColors[i];
            Colors[i].a = 1;
        }

        MPB = new MaterialPropertyBlock();
    }

    void Update()
    {
        if (Generate)
        {
            //Util vars
            int Infinit = 0;

            // A fresh grid each build, so every cell starts at 0.
            Cells = new int[CellCount.x][];
            for (int i = 0; i < CellCount.x; i++)
            {
                Cells[i] = new int[CellCount.y];
            }


            // DestroyImmediate removes the child at once so childCount drops each pass; Infinit
            // caps the loop at 100000 passes.
            while (transform.childCount > 0 && Infinit < 100000)
            {
                DestroyImmediate(transform.GetChild(0).gameObject);
                Infinit++;
            }

            //Player start position
            Vector2Int PlayerPos = new Vector2Int(Random.Range(0, CellCount.x), Random.Range(0, CellCount.y));
            Cells[PlayerPos.x][PlayerPos.y] = 3;

            PlayerInstance.transform.position = new Vector3(StartPosition.x + PlayerPos.x * CellSize,
                                          StartPosition.y + PlayerInstance.transform.position.y,
                                          StartPosition.z + PlayerPos.y * CellSize);

            PortalInstance.transform.position = PlayerInstance.transform.position;

            //Collect Instantiate
            for (int i = 0; i < 10; i++)
            {
                int x = Random.Range(0, CellCount.x);
                int y = Random.Range(0, CellCount.y);
                int Infinit2 = 0;
                // Retries until the cell is empty and is not the player's cell. After 1000 failed
                // tries that item is dropped.
                while ((Mathf.Abs(PlayerPos.x - x) < 1 && Mathf.Abs(PlayerPos.y - y) < 1 || Cells[x][y] != 0) && Infinit2 < 1000)
                {
                    x = Random.Range(0, CellCount.x);
                    y = Random.Range(0, CellCount.y);
                    Infinit2++;
                }

                if (Infinit2 < 1000)
                {
                    // Item i is stored as -(i + 1), so items are numbered -1 to -10.
                    Cells[x][y] = (i + 1) * -1;
                }
            }
            // The amount is scaled by Stage into a local, so each regeneration starts from the
            // inspector value.
            float TempEnemyAmount = EnemyRandomAmount * Stage; //Stage
            // The first Cap enemies use EnemyInstances[0] and the rest [1]. With a base of 4,
            // stage 1 gives 3 and 1, and stage 2 (8 enemies, Cap 6) gives 6 and 2.
            int Cap = (int)TempEnemyAmount - 1;
            if (Stage > 1)
            {
                Cap = (int)(TempEnemyAmount - TempEnemyAmount / 4);
            }
            // A fractional amount rounds up: 2.5 runs i = 0, 1, 2.
            for (int i = 0; i < TempEnemyAmount; i++)
            {
                int x = Random.Range(0, CellCount.x);
                int y = Random.Range(0, CellCount.y);
                int Infinit2 = 0;
                // Rejects the 3x3 block around the player and any item cell; an earlier enemy's
                // cell is not rejected.
                while ((Mathf.Abs(PlayerPos.x - x) < 2 && Mathf.Abs(PlayerPos.y - y) < 2 || Cells[x][y] < 0) && Infinit2 < 100)
                {
                    x = Random.Range(0, CellCount.x);
                    y = Random.Range(0, CellCount.y);
                    Infinit2++;
                }

                if (Infinit2 < 100)
                {
                    int Index = 0;
                    if (i < Cap)
                    {
                        Index = 0;
                    }
                    else
                    {
                        Index = 1;
                    }

                    GameObject TempObj = Instantiate(EnemyInstances[Index], transform);
                    TempObj.transform.position = new Vector3(StartPosition.x + x * CellSize,
                                                        StartPosition.y + TempObj.transform.position.y,
                                                        StartPosition.z + y * CellSize);
                    Cells[x][y] = 2;
                }
            }

            //Wall Instantiate
            for (int i = 0; i < CellCount.x; i++)
            {
                for (int j = 0; j < CellCount.y; j++)
                {
                    // Only empty and item cells can get a wall; player and enemy cells never do.
                    if (Cells[i][j] <= 0)
                    {
                        // Item cells always get a wall, which then holds that item's negative
                        // number in HaveItem.
                        if (Random.Range(0, WallRandomAmount) < 1 || Cells[i][j] < 0)
                        {
                            GameObject TempObj = Instantiate(WallInstances[Random.Range(0, WallInstances.Length)], transform);

                            WallC WC = TempObj.GetComponent<WallC>();

                            WC.MazeIndex = new Vector2Int(i, j);
                            WC.MC = this;

                            if (Cells[i][j] < 0)
                            {
                                WC.HaveItem = Cells[i][j];
                            }

                            TempObj.transform.position = new Vector3(StartPosition.x + i * CellSize,
                                                        StartPosition.y + TempObj.transform.position.y,
                                                        StartPosition.z + j * CellSize);

                            Cells[i][j] = 1;
                        }
                    }
                }
            }

            Generate = false;
            Pause = true;
        }

        // Rebuilds with the same Stage.
        if (Input.GetKeyDown(KeyCode.A))
        {
            Generate = true;
        }
    }
}
