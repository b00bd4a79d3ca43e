/*
 * Drives one maze enemy whose Type picks its per-frame behaviour delegate in Start. Type 1 wanders
 * at random, 2 steps toward the player, 3 stands still firing BulletGo copies and turning, and 4
 * flies forward until its cell is blocked and then destroys itself. The maze is a grid of 50-unit
 * cells read from MC.Cells. Types 1 and 2 move one whole cell at a time: they pick MoveAxis and
 * EndCellPos, translate each frame, and let CheckMove snap them onto the cell once 50 units are
 * covered. The static MazeCreator.Pause halts the behaviour but not the sprite animation.
 */
using UnityEngine;

public class MazeEnemy : MonoBehaviour
{
    public int Type;
    public float Speed;
    bool Moving;
    float Timer;
    float MaxTimer;
    Vector3 MoveAxis;
    Vector3 StartCellPos;
    Vector3 EndCellPos;
    /// <summary>
    /// GetPlayerDirection relies on this index order: 0 is +x, 1 is -x, 2 is +z, 3 is -z.
    /// </summary>
    Vector3[] Directions;
    Material MazeEnemyMaterial;
    Vector2 SpriteOffset;
    public float AniSpeed;
    public float AniCounter;
    public MazeCreator MC;
    public Transform PlayerT;
    public GameObject BulletGo;

    Action EnemyAction;
    public Texture2D SpriteTexture;

    public Color EnemyColor;

    delegate void Action();

    // Start is called before the first frame update
    void Start()
    {
        MazeEnemyMaterial = GetComponent<MeshRenderer>().material;

        SpriteOffset.y = 0;
        SpriteOffset.x = 0.25f;
        MazeEnemyMaterial.SetTextureOffset("_MainTexture", SpriteOffset);

        Directions = new Vector3[4];
        Directions[0] = new Vector3(1, 0, 0);
        Directions[1] = new Vector3(-1, 0, 0);
        Directions[2] = new Vector3(0, 0, 1);
        Directions[3] = new Vector3(0, 0, -1);

        if (Type == 2)
        {
            MazeEnemyMaterial.SetColor("_TintColor", EnemyColor);
        }

        // Type must be 1 to 4. Otherwise EnemyAction stays null and the unpaused call in Update
        // throws.
        switch(Type)
        {
            case 1:
                EnemyAction = new Action(Enemy1Actions);
                break;
            case 2:
                EnemyAction = new Action(Enemy2Actions);
                break;
            case 3:
                EnemyAction = new Action(Enemy3Actions);
                // Only the type 3 turret sets an interval here. Type 1 starts with MaxTimer at 0,
                // so it picks its first move on the first unpaused frame.
                MaxTimer = 1;
                break;
            case 4:
                EnemyAction = new Action(Enemy4Actions);
                break;
        }

        StartCellPos = transform.position;
        EndCellPos = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if(!MazeCreator.Pause)
        {
            EnemyAction();
        }

        if(Type != 3)
        {
            SetAnimation();
        }
    }

    void SetAnimation()
    {
        // A new frame is shown each time the counter passes 10, so AniSpeed 50 gives 5 frames per
        // second.
        AniCounter += AniSpeed * Time.deltaTime;

        if(AniCounter > 10)
        {
            SpriteOffset.x += 0.125f;

            // Columns run from 0.25 to 0.875 in steps of 0.125, six frames in all. On wrap, a row
            // of 0 or -0.125 is picked at random.
            if (SpriteOffset.x > 0.875f)
            {
                SpriteOffset.x = 0.25f;
                SpriteOffset.y = Random.Range(0, 2)*-0.125f;
            }

            MazeEnemyMaterial.SetTextureOffset("_MainTexture", SpriteOffset);

            AniCounter = 0;
        }
    }

    void Enemy1Actions()
    {
        if(!Moving)
        {
            Timer += Time.deltaTime;

            if(Timer > MaxTimer)
            {
                Moving = true;
                // The pause before the next move is 0.0 to 0.9 seconds, in tenths.
                MaxTimer = Random.Range(0, 10) * 0.1f;

                if(Random.Range(0, 2) == 0)
                {
                    // Integer Random.Range excludes 2 and returns -1, 0 or 1. Since 0 is mapped to
                    // 1, +1 comes up twice as often as -1.
                    MoveAxis.x = Random.Range(-1, 2);

                    if(MoveAxis.x == 0)
                    {
                        MoveAxis.x = 1;
                    }

                    if(CheckWall())
                    {
                        StartCellPos = transform.position;
                        EndCellPos.x = StartCellPos.x + MoveAxis.x * 50;
                        EndCellPos.z = transform.position.z;
                    }
                    else
                    {
                        Moving = false;
                        // The next attempt and CheckWall both read MoveAxis, so the tried axis is
                        // cleared here. A leftover component would make the next check diagonal.
                        MoveAxis.x = 0;
                        Timer = 1;
                    }

                }
                else
                {
                    MoveAxis.z = Random.Range(-1, 2);

                    if(MoveAxis.z == 0)
                    {
                        MoveAxis.z = 1;
                    }

                    if (CheckWall())
                    {
                        StartCellPos = transform.position;
                        EndCellPos.z = StartCellPos.z + MoveAxis.z * 50;
                        EndCellPos.x = transform.position.x;
                    }
                    else
                    {
                        Moving = false;
                        MoveAxis.z = 0;
                        Timer = 1;
                    }
                }

                Timer = 0;                
            }
        }
        else
        {
            transform.Translate(MoveAxis * Speed * Time.deltaTime);

            CheckMove();
        }
    }

    void Enemy2Actions()
    {
        if (!Moving)
        {
            Moving = true;

            // When every neighbour is blocked, MoveAxis comes back zero and Moving is reset, so
            // the search repeats each frame until a cell opens.
            GetPlayerDirection();

            if(MoveAxis != Vector3.zero)
            {
                StartCellPos = transform.position;

                if (MoveAxis.x != 0)
                {
                    EndCellPos.x = StartCellPos.x + MoveAxis.x * 50;
                    EndCellPos.z = transform.position.z;
                }
                else
                {
                    EndCellPos.z = StartCellPos.z + MoveAxis.z * 50;
                    EndCellPos.x = transform.position.x;
                }
            }
            else
            {
                Moving = false;
            }
        }
        else
        {
            transform.Translate(MoveAxis * Speed * Time.deltaTime);

            CheckMove();
        }
    }

    void Enemy3Actions()
    {
        Timer += Time.deltaTime;

        if(Timer > MaxTimer)
        {
            GameObject BulletClone;
            BulletClone = Instantiate(BulletGo, transform.position, transform.rotation);
            BulletClone.SetActive(true);
            // Integer Random.Range(-1, 1) returns -1 or 0, so the turret either turns 90 degrees
            // one way or keeps facing the same way.
            transform.Rotate(0, Random.Range(-1, 1) * 90, 0);
            Timer = 0;
        }
    }

    void Enemy4Actions()
    {
        // MoveAxis is never set for this type, so CheckWall tests the cell the enemy is in. It is
        // destroyed on entering a cell of value 1 or leaving the grid.
        transform.Translate(Vector3.forward * Speed * Time.deltaTime);

        if(!CheckWall())
        {
            Destroy(gameObject);
        }
    }

    void CheckMove()
    {
        if(MoveAxis.x != 0)
        {
            // The last step can overshoot by up to one frame's travel. Snapping to EndCellPos
            // keeps positions on exact 50-unit multiples, and EndCellPos.y still holds the height
            // from Start.
            if(Mathf.Abs(StartCellPos.x - transform.position.x) > 50)
            {
                transform.position = EndCellPos;
                Moving = false;
                MoveAxis = new Vector3(0,0,0);
            }
        }
        else
        {
            if(Mathf.Abs(StartCellPos.z - transform.position.z) > 50)
            {
                transform.position = EndCellPos;
                Moving = false;
                MoveAxis = new Vector3(0, 0, 0);
            }
        }
    }

    bool CheckWall()
    {
        // Casting truncates toward zero, so position (125, 0, 260) with MoveAxis (1, 0, 0) checks
        // cell [3][5]. The first index is x and the second z. A cell outside the grid counts as
        // blocked, like a value of 1.
        int x = (int)(transform.position.x / 50) + (int)MoveAxis.x;
        int z = (int)(transform.position.z / 50) + (int)MoveAxis.z;

        if(x < MC.Cells.Length && x > -1 && z < MC.Cells[0].Length && z > -1)
        {
            if (MC.Cells[x][z] == 1)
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

    void GetPlayerDirection()
    {
        int axisx1, axisx2;
        int axisz1, axisz2;
        float dx = PlayerT.position.x - transform.position.x;
        float dz = PlayerT.position.z - transform.position.z;

        // Ranks the x and z directions that point toward the player first and the opposite ones as
        // fallbacks.
        if(dx > 0)
        {
            axisx1 = 0;
            axisx2 = 1;
        }
        else
        {
            axisx1 = 1;
            axisx2 = 0;
        }

        if(dz > 0)
        {
            axisz1 = 2;
            axisz2 = 3;
        }
        else
        {
            axisz1 = 3;
            axisz2 = 2;
        }

        // Example: dx 120 and dz -30 try +x, -z, +z, then -x. When |dz| is larger or equal, the z
        // direction toward the player is tried first and the x one toward the player second.
        if(Mathf.Abs(dx) > Mathf.Abs(dz))
        {
            ForcePlayerDirection(axisx1, axisz1, axisz2, axisx2);
        }
        else
        {
            ForcePlayerDirection(axisz1, axisx1, axisz2, axisx2);
        }
     }

    /// <summary>
    /// Takes the first of the four directions whose neighbour cell is free, and leaves MoveAxis
    /// zero when all four are blocked.
    /// </summary>
    void ForcePlayerDirection(int pos1, int pos2, int pos3, int pos4)
    {
        MoveAxis = Directions[pos1];

        if (!CheckWall())
        {
            MoveAxis = Directions[pos2];

            if(!CheckWall())
            {
                MoveAxis = Directions[pos3];

                if (!CheckWall())
                {
                    MoveAxis = Directions[pos4];

                    if (!CheckWall())
                    {
                        MoveAxis = Vector3.zero;
                    }
                }
            }
        } 
    }
}
