/*
 * Keyboard-driven physics object. Each Update handles a moving-platform group first, then
 * shooting, jumping, crouching, turning and acceleration. It sums the result with AutoSpeed into
 * TranslationValue, moves on each axis, applies gravity, and checks for a fall below -100. Speed,
 * MaxSpeed, slip factor, AutoSpeed and GravityDec are restored to defaults after use, so values
 * set between two Updates affect one step. The frame ends by syncing the transform and camera and
 * clearing the solid-point and translation accumulators.
 */
using UnityEngine;

public class Player : PhysicObject
{
    public CameraControl CameraControlRef;

    public float JumpSpeed;
    public float RotationSpeed;

    public MeshRenderer mr;

    public ObjectPool ShotPool;

    public bool Dead;

    public override void Start()
    {
        base.Start();

        mr = GetComponent<MeshRenderer>();
    }

    public override void Update()
    {
        //Moveing platform
        if (CurrentMPGroup != null)
        {
            // Runs before input so the platform's motion is handled ahead of this frame's
            // movement.
            CheckMPGroup(CurrentMPGroup.PlatformRef);
        }

        //Shots
        if (Input.GetKeyDown(KeyCode.X))
        {
            // A null result simply skips the shot.
            GameObject TempObj = ShotPool.ActiveObject();
            if (TempObj != null)
            {
                TempObj.transform.position = Position;
                // Both the transform and the shot's own Position are set, since the shot writes
                // Position back to its transform each frame.
                TempObj.GetComponent<Shot>().Position = Position;
                TempObj.transform.forward = transform.forward;
            }
        }

        //Check keys
        EspButtonPressed = false;
        if (Input.GetKey(KeyCode.Space))
        {
            // True on every frame Space is held, not only on the press.
            EspButtonPressed = true;
        }

        //Jump
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // A jump is also allowed while descending (Gravity < 0), not only when grounded.
            if (Grounded == true || Gravity < 0)
            {
                Gravity = JumpSpeed;

                if (CurrentMPlatform)
                {
                    // Leaving a moving platform lowers its TopObjects count, and every contact
                    // reference is dropped.
                    CurrentMPlatform.TopObjects--;
                }
                CurrentMPlatform = null;
                CurrentSlope = null;
                CurrentRotPlat = null;
                CurrentSphere = null;
            }
        }

        if (Input.GetKey(KeyCode.Z))
        {
            // Holding Z halves the height from 50 to 25.
            Scale.y = 25;
        }
        else
        {
            Scale.y = 50;
        }

        //Rotation of the player
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            transform.Rotate(0, -RotationSpeed * Time.deltaTime, 0);
            // CurrentRotation tracks the yaw separately for the camera.
            CurrentRotation.y -= RotationSpeed * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            transform.Rotate(0, RotationSpeed * Time.deltaTime, 0);
            CurrentRotation.y += RotationSpeed * Time.deltaTime;
        }

        //Movement
        if (Input.GetKey(KeyCode.UpArrow))
        {
            // Speed builds by Speed per second until MaxSpeed, then holds at MaxSpeed.
            if (Aceleration < MaxSpeed)
            {
                Aceleration += Speed * Time.deltaTime;
            }
            else
            {
                Aceleration = MaxSpeed;
            }
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            if (Aceleration > -MaxSpeed)
            {
                Aceleration -= Speed * Time.deltaTime;
            }
            else
            {
                Aceleration = -MaxSpeed;
            }
        }
        else
        {
            // Decays toward zero: 100 with factor 2 and dt 0.02 loses 4, giving 96; anything below
            // 1 snaps to 0.
            Aceleration -= Aceleration * CurrentSliperFactor * Time.deltaTime;
            if (Mathf.Abs(Aceleration) < 1)
            {
                Aceleration = 0;
            }
        }

        if (Aceleration != 0)
        {
            // Aceleration is applied along the facing direction on x and z.
            TranslationValue.x += transform.forward.x * Aceleration;
            TranslationValue.z += transform.forward.z * Aceleration;
        }

        //Auto movement
        if (AutoSpeed != Vector3.zero)
        {
            if (AutoSpeed.x != 0)
            {
                TranslationValue.x += AutoSpeed.x;
            }
            if (AutoSpeed.z != 0)
            {
                TranslationValue.z += AutoSpeed.z;
            }
        }

        if (TranslationValue.x != 0f || TranslationValue.z != 0f)
        {
            // TranslationValue acts as a per-second velocity here.
            MoveX(TranslationValue.x * Time.deltaTime);
            MoveZ(TranslationValue.z * Time.deltaTime);
        }

        CurrentSliperFactor = SliperFactor;

        Speed = NormalSpeed;
        MaxSpeed = NormalSpeed;
        AutoSpeed = Vector3.zero;

        if (CurrentMPlatform)
        {
            // Rests on top of the platform: its centre y plus its half height plus Scale.y.
            SetYPosition(CurrentMPlatform.Position.y + Scale.y + CurrentMPlatform.Size.y);
        }

        // Gravity is this frame's y displacement, then it drops by GravityDec per second;
        // GravityDec returns to 1000 so a changed value lasts one frame.
        MoveY(Gravity);
        Gravity -= GravityDec * Time.deltaTime;

        GravityDec = 1000;

        if (Position.y < -100 && !Dead)
        {
            // Dead stops the scene load from repeating on later frames.
            Dead = true;
            SceneControl.StartLoadScene(0);
        }

        CheckSmashPoints();

        // The transform follows Position only after all moves are done.
        transform.position = Position;

        CameraControlRef.TranslateToTarget();
        CameraControlRef.RotateToTarget(CurrentRotation);

        //Zera os valaores de accelecao
        SolidPointsX = Vector2Int.zero;
        SolidPointsY = Vector2Int.zero;
        SolidPointsZ = Vector2Int.zero;
        TranslationValue = Vector3.zero;
    }
}
