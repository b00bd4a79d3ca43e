/*
 * Moves the maze player one 50-unit cell at a time from the arrow keys, fires the attack object
 * with Z or X, and animates the sprite sheet. Movement keys are read only while OnCell is true.
 * SetMove checks the neighbour in MC.Cells, sets MoveAxis and EndCellPos and clears OnCell, and
 * CheckMove snaps onto EndCellPos and sets OnCell again after 50 units. Touching an Enemy shrinks
 * the player and starts the message fade. Ten items, or one item plus the portal, set PassStage,
 * after which every frame asks UIControl to fade to scene 3 with AddStage set.
 */
using UnityEngine;

public class MazePlayer : MonoBehaviour
{
    public float Speed;
    public bool OnCell;
    public bool OnAttack;
    public Vector3 MoveAxis;
    public Vector3 StartCellPos;
    public Vector3 EndCellPos;
    public MazeCreator MC;
    public UIControl UICRef;
    public Material MRef;
    public GameObject PAttack;
    public Attack PAttackSC;
    Vector2 SpriteOffset;
    Vector2 SpriteScale;
    Vector2 Direction;
    bool Dead;
    public bool PassStage;
    /// <summary>
    /// SetAnimation uses this as a timer in seconds, not as a speed.
    /// </summary>
    public float AniSpeed;

    // Start is called before the first frame update
    void Start()
    {
        OnCell = true;
        EndCellPos = transform.position;
        MRef = GetComponent<MeshRenderer>().material;
        PAttackSC = PAttack.GetComponent<Attack>();

        SpriteOffset.y = 0.5f;
        Direction = Vector2.zero;
        OnCell = true;
    }

    // Update is called once per frame
    void Update()
    {
        if(!PassStage)
        {
            if(!MazeCreator.Pause)
            {
                if (!Dead)
                {
                    if (OnCell)
                    {
                        // Vertical keys are handled before horizontal ones. With Down and Left
                        // held, both SetMove calls run from the same cell, and a free horizontal
                        // move replaces the vertical one. Direction ends up horizontal either way.
                        if (Input.GetKey(KeyCode.DownArrow))
                        {
                            SetMove(0, -1);
                        }
                        else
                        {
                            if (Input.GetKey(KeyCode.UpArrow))
                            {
                                SetMove(0, 1);
                            }
                        }
                        if (Input.GetKey(KeyCode.LeftArrow))
                        {
                            SetMove(-1, 0);
                        }
                        else
                        {
                            if (Input.GetKey(KeyCode.RightArrow))
                            {
                                SetMove(1, 0);
                            }
                        }
                    }

                    // The attack keys work in the middle of a move too, since they sit outside the
                    // OnCell check.
                    if (Input.GetKey(KeyCode.Z))
                    {
                        EnableAttack(0);
                    }
                    else
                    {
                        if (Input.GetKey(KeyCode.X))
                        {
                            EnableAttack(1);
                        }
                    }

                    SetAnimation();

                    if (MoveAxis != Vector3.zero)
                    {
                        // MoveAxis already carries Speed from SetMove, so the player travels Speed
                        // units per second here.
                        transform.Translate(MoveAxis * Time.deltaTime);

                        CheckMove();
                    }
                }
                else
                {
                    // Shrinks by a tenth per frame, so from a scale of 1 it takes 22 frames to
                    // fall below 0.1, whatever the frame rate.
                    transform.localScale *= 0.9f;

                    if(transform.localScale.x < 0.1f)
                    {
                        UICRef.MIFade = 1;
                        UICRef.SceneToLoad = 2;
                    }
                }
            }

            // R and the item count are checked even while paused or dead.
            if (Input.GetKey(KeyCode.R))
            {
                UICRef.Fade = 1;
                UICRef.SceneToLoad = 2;
            }

            if (MC.ItemCount >= 10)
            {
                PassStage = true;
            }
        }
        else
        {
            // These are set every frame until the scene loads. UIControl raises the stage only
            // once, when the fade-out completes.
            UICRef.Fade = 1;
            UICRef.SceneToLoad = 3;
            UICRef.AddStage = true;
        }
    }

    void EnableAttack(int action)
    {
        // Only one attack runs at a time: nothing happens while PAttackSC.Enabled is still set.
        if(!PAttackSC.Enabled)
        {
            OnAttack = true;
            PAttackSC.Enabled = true;

            // The attack appears one cell ahead in the facing direction. While Direction is still
            // zero, before the first arrow key, it keeps its last position and direction.
            if(Direction.x != 0)
            {
                if(Direction.x > 0)
                {
                    PAttack.transform.position = transform.position + new Vector3(50, 0, 0);
                    PAttackSC.Direction = new Vector2(1, 0);
                }
                else
                {
                    PAttack.transform.position = transform.position + new Vector3(-50, 0, 0);
                    PAttackSC.Direction = new Vector2(-1, 0);
                }
            }
            else if (Direction.y != 0)
            {
                if (Direction.y > 0)
                {
                    PAttack.transform.position = transform.position + new Vector3(0, 0, 50);
                    PAttackSC.Direction = new Vector2(0, 1);
                }
                else
                {
                    PAttack.transform.position = transform.position + new Vector3(0, 0, -50);
                    PAttackSC.Direction = new Vector2(0, -1);
                }
            }

            // Action 1, the X key, replaces the direction with (-100, 0) after the placement
            // above.
            if (action > 0)
            {
                PAttackSC.Direction = new Vector2(-100, 0);
            }
        }
    }

    /// <summary>
    /// Direction changes even when the neighbour is blocked, so pressing toward a wall still turns
    /// the player. The target is one 50-unit step: from x 100 with x = 1, EndCellPos.x is 150.
    /// </summary>
    void SetMove(float x, float z)
    {
        if (x != 0)
        {
            Direction.x = x;
            Direction.y = 0;

            if (CheckWall(x, z))
            {
                StartCellPos = transform.position;
                MoveAxis.x = x * Speed;
                MoveAxis.z = 0;
                EndCellPos.x = StartCellPos.x + x * 50;
                EndCellPos.z = transform.position.z;
                OnCell = false;
            }
        }
        else
        {
            Direction.y = z;
            Direction.x = 0;

            if (CheckWall(x, z))
            {
                StartCellPos = transform.position;
                MoveAxis.z = z * Speed;
                MoveAxis.x = 0;
                EndCellPos.z = StartCellPos.z + z * 50;
                EndCellPos.x = transform.position.x;
                OnCell = false;
            }
        }
    }

    void CheckMove()
    {
        if (MoveAxis.x != 0)
        {
            if(Mathf.Abs(StartCellPos.x - transform.position.x) > 50)
            {
                transform.position = EndCellPos;
                OnCell = true;
                MoveAxis = Vector3.zero;
            }
        }
        else
        {
            if (Mathf.Abs(StartCellPos.z - transform.position.z) > 50)
            {
                transform.position = EndCellPos;
                OnCell = true;
                MoveAxis = Vector3.zero;
            }
        }
    }

    bool CheckWall(float x, float z)
    {
        // Same lookup as the enemies use: it truncates position/50 and adds the step. A cell
        // outside the grid counts as blocked, like a value of 1.
        int xr = (int)(transform.position.x / 50) + (int)x;
        int zr = (int)(transform.position.z / 50) + (int)z;

        if (xr < MC.Cells.Length && xr > -1 && zr < MC.Cells[0].Length && zr > -1)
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

    void SetAnimation()
    {
        AniSpeed += Time.deltaTime;

        // Every 0.1 seconds the column toggles between 0 and 0.125, a two-frame cycle.
        if(AniSpeed > 0.1f)
        {
            AniSpeed = 0;
            SpriteOffset.x += 0.125f;

            if (SpriteOffset.x > 0.125f)
            {
                SpriteOffset.x = 0;
            }
        }
       
        // Walking right, left, up and down use rows 0, 0.875, 0.75 and 0.625. Standing on a cell
        // uses 0.5, 0.375, 0.25 and 0.125. With no Direction yet, the row stays at 0.5 from Start.
        if(!OnCell)
        {
            if(Direction.x != 0)
            {
                if(Direction.x > 0)
                {
                    SpriteOffset.y = 0.0f;
                }
                else
                {
                    SpriteOffset.y = 0.875f;
                }
            }
            else
            {
                if(Direction.y != 0)
                {
                    if(Direction.y > 0)
                    {
                        SpriteOffset.y = 0.75f;
                    }
                    else
                    {
                        SpriteOffset.y = 0.625f;
                    }
                }
            }
        }
        else
        {
            if (Direction.x != 0)
            {
                if (Direction.x > 0)
                {
                    SpriteOffset.y = 0.5f;
                }
                else
                {
                    SpriteOffset.y = 0.375f;
                }
            }
            else
            {
                if (Direction.y != 0)
                {
                    if (Direction.y > 0)
                    {
                        SpriteOffset.y = 0.25f;
                    }
                    else
                    {
                        SpriteOffset.y = 0.125f;
                    }
                }
            }
        }

        MRef.SetTextureOffset("_MainTexture", SpriteOffset);
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag.Equals("Enemy"))
        {
            Dead = true;
        }
        else if(other.tag.Equals("Portal"))
        {
            // The portal counts only once at least one item is held, the same threshold Portal
            // uses to show itself.
            if(MC.ItemCount >= 1)
            {
                PassStage = true;
            }
        }
    }
}
