/*
 * A Unity component that moves an object through a level of box-shaped platforms using its own
 * collision code rather than Unity physics. Each frame, Update steers the object on x and z toward
 * target, then applies Gravity on y. MoveX, MoveY and MoveZ each shift Position along one axis,
 * resolve overlaps with the platforms in the grid cell given by QuadIndex and with the platforms
 * in MPlatformList, then reclamp that axis of QuadIndex. The collision handlers switch on
 * Platform.Type to push the object out, land it, set the Grounded and SolidPoints flags, or change
 * speed, gravity, slope, sphere, spinning-disc and moving-group state. Position is the working
 * value and is copied to transform.position at the end of Update and of the Set*Position methods.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicObject : MonoBehaviour{

    /// <summary>
    /// Cell of PlatControlRef.PlatformQuads, indexed [x][y][z], whose platforms are tested in every
    /// collision pass. The Move methods clamp each axis to the array bounds through SetQuadIndex.
    /// </summary>
    public Vector3Int QuadIndex;
    public PlatformControl PlatControlRef;
    /// <summary>
    /// Position is the simulated centre. SafePosition is the last position where the object stood
    /// on something. StartPosition is the respawn point, filled on the first landing while it still
    /// equals Vector3.zero. Scale holds half the local scale, so it serves as the object's
    /// half-extents in every overlap test.
    /// </summary>
    public Vector3 Position,
        SafePosition,
        StartPosition,
        CurrentRotation,
        Scale;
    /// <summary>
    /// Gravity is the vertical speed in units per second, positive upward, because MoveY multiplies
    /// it by deltaTime. Each frame it is lowered by GravityDec times deltaTime, and most landings
    /// reset it to zero.
    /// </summary>
    public float Gravity, GravityDec;
    public float Speed, NormalSpeed, MaxSpeed;
    /// <summary>
    /// Set by conveyor platforms (type 4) and spinning platforms (type 8) as a push in x and z.
    /// </summary>
    public Vector3 AutoSpeed;
    public float Aceleration;
    /// <summary>
    /// CurrentSliperFactor is set to 0.1 when landing on type 2 platforms.
    /// </summary>
    public float SliperFactor, CurrentSliperFactor;
    public Vector3 TranslationValue;

    public bool Grounded;
    /// <summary>
    /// Contact flags, each component 0 or 1. SolidPointsY.x means landed on top and SolidPointsY.y
    /// means hit from below. The X and Z .x components mean pushed toward the positive side and .y
    /// toward the negative side, although some slope walls set .x for either side. Only the jump
    /// branch in Update clears them, and CheckSmashPoints reads a pair equal to (1,1) as being
    /// squeezed on that axis.
    /// </summary>
    public Vector2Int SolidPointsX, SolidPointsY, SolidPointsZ;

    /// <summary>
    /// Joined by touching a type 7 platform. Its MovingPlatformsList becomes MPlatformList, which
    /// every collision pass iterates, so MPlatformList must already hold a list before the first
    /// Update.
    /// </summary>
    public MovingPlatformGroup CurrentMPGroup;
    public MovingPlatform CurrentMPlatform;
    public Vector3 MPlatformDistance;
    public List<MovingPlatform> MPlatformList;

    /// <summary>
    /// CurrentSlope and CurrentSphere keep the object snapped to that surface after the first
    /// contact, even when it is above it. RotPlatRotation stores the distance to the centre of the
    /// last spinning platform.
    /// </summary>
    public Platform CurrentSlope;
    public Platform CurrentSphere;
    public Platform CurrentRotPlat;
    public float RotPlatRotation;

    /// <summary>
    /// Only the x and z of target are followed; y is left to gravity and collisions.
    /// </summary>
    public Transform target;
    /// <summary>
    /// Chooses the stronger bounce factor on type 9 platforms.
    /// </summary>
    public bool EspButtonPressed;

    // Start is called before the first frame update
    public virtual void Start()
    {
        // Truncating division picks the cell. For example, x = 250 with QuadSize.x = 100 gives 2,
        // and -50 truncates toward zero to 0. Unlike the Move methods, nothing clamps these values
        // here, so the object has to start inside the grid.
        QuadIndex.x = (int)(transform.position.x / PlatControlRef.QuadSize.x);
        QuadIndex.y = (int)(transform.position.y / PlatControlRef.QuadSize.y);
        QuadIndex.z = (int)(transform.position.z / PlatControlRef.QuadSize.z);

        Position = transform.position;
        // Halving makes Scale a half-extent: a localScale of 20 gives 10, so the object spans
        // Position ± 10 on that axis.
        Scale = transform.localScale * 0.5f;
        CurrentRotation = transform.eulerAngles;
    }

    // Update is called once per frame
    public virtual void Update()
    {
        // Group membership is rechecked every frame against the box of the group's PlatformRef,
        // and leaving that box drops the group.
        if (CurrentMPGroup != null)
        {
            CheckMPGroup(CurrentMPGroup.PlatformRef);
        }

        // A horizontal contact flag left from an earlier frame while grounded starts a jump.
        // Gravity becomes 600 upward, the current moving platform and slope are dropped, and all
        // flags are cleared. This branch is the only place the flags and CurrentSlope are reset.
        if (SolidPointsZ != Vector2.zero || SolidPointsX != Vector2.zero)
        {
            if (Grounded)
            {
                Gravity = 600;

                if (CurrentMPlatform) {
                    // Keeps the platform's count of riders right when the object leaves it by
                    // jumping.
                    CurrentMPlatform.TopObjects--;
                }

                CurrentMPlatform = null;
                CurrentSlope = null;
                Grounded = false;
                SolidPointsX = Vector2Int.zero;
                SolidPointsY = Vector2Int.zero;
                SolidPointsZ = Vector2Int.zero;
            }
        }

        //anda pra frente
        if (Mathf.Abs(target.position.x - Position.x) > 100f)
        {
            if (target.position.x < Position.x)
            {
                MoveX(-Speed * Time.deltaTime);
            }
            else
            {
                MoveX(Speed * Time.deltaTime);
            }
        }

        // Z is moved after x, so x collisions are already resolved when the z pass runs.
        if (Mathf.Abs(target.position.z - Position.z) > 100f)
        {
            if (target.position.z < Position.z)
            {
                MoveZ(-Speed * Time.deltaTime);
            }
            else
            {
                MoveZ(Speed * Time.deltaTime);
            }
        }

        // While riding a moving platform, y is snapped to the platform's top before gravity is
        // applied. SetYPosition also reruns the y collisions and writes the transform.
        if (CurrentMPlatform) {
            SetYPosition(CurrentMPlatform.Position.y + Scale.y + CurrentMPlatform.Size.y);
        }
        
        // MoveY receives Gravity unscaled and multiplies it by deltaTime itself, whereas MoveX and
        // MoveZ receive steps already scaled. With GravityDec 1200 and deltaTime 0.02, Gravity
        // drops by 24 per frame until a landing resets it.
        MoveY(Gravity);
        Gravity -= GravityDec * Time.deltaTime;
        
        // Falling below y = -100 respawns the object at StartPosition.
        if(Position.y < -100f){
            Position = StartPosition;
        }

        // Position is written to the transform once, after all axes are resolved.
        transform.position = Position;
    }

    /// <summary>
    /// Size is treated as a half-extent. The group is left as soon as the gap on any one axis
    /// exceeds the sum of the half-sizes. print writes p to the Unity console on every call.
    /// </summary>
    public void CheckMPGroup(Platform p) {
        print(p);
        if(Mathf.Abs(p.Position.x - this.Position.x) > p.Size.x + this.Scale.x ||
            Mathf.Abs(p.Position.z - this.Position.z) > p.Size.z + this.Scale.z ||
            Mathf.Abs(p.Position.y - this.Position.y) > p.Size.y + this.Scale.y){
            // The object removes itself from the group's list of objects, but MPlatformList still
            // refers to the group's platforms.
            CurrentMPGroup.PObjectsList.Remove(this);
            CurrentMPGroup = null;
        }
    }

    /// <summary>
    /// Being pressed from both sides on any single axis sends the object back to StartPosition.
    /// </summary>
    public void CheckSmashPoints() {
        if (this.SolidPointsX == new Vector2Int(1,1) || this.SolidPointsY == new Vector2Int(1,1) || this.SolidPointsZ == new Vector2Int(1,1)){
            
            Position = StartPosition;
            print("smashed!");
        }
    }

    /// <summary>
    /// Grounded is cleared before the checks, so it is true after this call only if some platform
    /// landed the object during this step.
    /// </summary>
    public void MoveY(float speed)
    {
        Position.y += speed * Time.deltaTime;
        Grounded = false;

        CheckPYCollisions();

        // The cell is recomputed from transform.position, which during Update still holds the
        // value written last frame, and is clamped to the y bound PlatformQuads[0].Length - 1.
        QuadIndex.y = SetQuadIndex((int)(transform.position.y / PlatControlRef.QuadSize.y), 0, PlatControlRef.PlatformQuads[0].Length - 1);
    }

    /// <summary>
    /// Static platforms in the current cell are checked first, then moving platforms, so a
    /// moving-platform landing can overwrite a static one in the same step.
    /// </summary>
    public void CheckPYCollisions(){//physic y collisions
        foreach (Platform p in PlatControlRef.PlatformQuads[QuadIndex.x][QuadIndex.y][QuadIndex.z])
        {   
            CheckYCollisions(p);
        }

        foreach (MovingPlatform m in MPlatformList)
        {
            CheckMPYCollisions(m);
        }
    }

    public void MoveX(float speed)
    {
        // The value is added as is; callers scale it by deltaTime.
        Position.x += speed;

        CheckPXCollisions();

        // The x cell is clamped to the outer array length, PlatformQuads.Length - 1.
        QuadIndex.x = SetQuadIndex((int)(transform.position.x / PlatControlRef.QuadSize.x), 0, PlatControlRef.PlatformQuads.Length - 1);
    }

    public void CheckPXCollisions(){//physic x collisions
        foreach (Platform p in PlatControlRef.PlatformQuads[QuadIndex.x][QuadIndex.y][QuadIndex.z])
        {   
            CheckXCollisions(p);
        }

        foreach (MovingPlatform m in MPlatformList)
        {
            CheckMPXCollisions(m);
        }
    }

    public void MoveZ(float speed){
        Position.z += speed;

        CheckPZCollisions();

        // The z cell is clamped to the innermost array length, PlatformQuads[0][0].Length - 1.
        QuadIndex.z = SetQuadIndex((int)(transform.position.z / PlatControlRef.QuadSize.z), 0, PlatControlRef.PlatformQuads[0][0].Length - 1);
    }

    public void CheckPZCollisions(){
        foreach (Platform p in PlatControlRef.PlatformQuads[QuadIndex.x][QuadIndex.y][QuadIndex.z])
        {
            CheckZCollisions(p);
        }

        foreach (MovingPlatform m in MPlatformList)
        {
            CheckMPZCollisions(m);
        }
    }

    /// <summary>
    /// The test is strict on x and z but inclusive on y, so an object resting exactly on top, with
    /// a gap equal to the summed half-sizes, still counts as touching and stays grounded every
    /// frame.
    /// </summary>
    public void CheckYCollisions(Platform p)
    {
        if (Mathf.Abs(p.Position.x - Position.x) < p.Size.x + Scale.x &&
            Mathf.Abs(p.Position.z - Position.z) < p.Size.z + Scale.z &&
            Mathf.Abs(p.Position.y - Position.y) <= p.Size.y + Scale.y)
        {
            switch (p.Type)
            {
                // A solid box. If the object's centre is above the platform's centre, it is placed
                // on top. For example, p.Position.y 0, Size.y 5 and Scale.y 10 give Position.y 15.
                // Otherwise it is pushed below and Gravity is zeroed, which ends an upward jump.
                case 0:
                    if (p.Position.y < Position.y)
                    {
                        Position.y = p.Position.y + p.Size.y + Scale.y;
                        SafePosition = Position;
                        // StartPosition is only taken while it is still the zero vector, so the
                        // first landing becomes the respawn point.
                        if(StartPosition == Vector3.zero){
                            StartPosition = SafePosition;
                        }

                        Gravity = 0;
                        Grounded = true;
                        SolidPointsY.x = 1;
                    }
                    else
                    {
                        Position.y = p.Position.y - p.Size.y - Scale.y;
                        SolidPointsY.y = 1;
                        Gravity = 0;
                    }
                    break;

                case 1:
                    // Type 1 is measured from the object's bottom point, its centre lowered by
                    // Scale.y, to the sphere centre, with Size.x as the radius. Once CurrentSphere
                    // is set, contact holds even outside the radius until SetSpherePosition
                    // drops it.
                    float dist = Vector3.Distance(p.Position, Position - new Vector3(0, Scale.y, 0));

                    // The object stays on the sphere while inside the radius or already attached
                    // to this sphere. SetSpherePosition may clear CurrentSphere, but the next line
                    // reattaches it in the same call.
                    if (dist < p.Size.x || CurrentSphere == p)
                    {
                        SetSpherePosition(p, dist);
                        
                        if(CurrentSphere != p){
                            CurrentSphere = p;
                        }
                        
                        SafePosition = Position;
                        if(StartPosition == Vector3.zero){
                            StartPosition = SafePosition;
                        }

                        Gravity = 0;
                        Grounded = true;
                        SolidPointsY.x = 1;
                    }
                    
                    break;

                // Lands and blocks like type 0, and also sets the slip factor.
                case 2:
                    if (p.Position.y < Position.y)
                    {
                        Position.y = p.Position.y + p.Size.y + Scale.y;
                        SafePosition = Position;
                        if(StartPosition == Vector3.zero){
                            StartPosition = SafePosition;
                        }

                        Gravity = 0;
                        Grounded = true;
                        CurrentSliperFactor = 0.1f;
                        SolidPointsY.x = 1;
                    }
                    else
                    {
                        Position.y = p.Position.y - p.Size.y - Scale.y;
                        SolidPointsY.y = 1;
                        Gravity = 0;
                    }
                    break;
                
                // A slow zone. Overlap changes speed and gravity but does not push the object out.
                case 3:
                    SetSlowPlatform();
                    break;
                
                // A conveyor. After landing, p.Index picks the axis and sign of a push of 50. Only
                // that one AutoSpeed component is written, so the other keeps its earlier value,
                // and an Index outside 0 to 3 writes nothing.
                case 4:
                    if (p.Position.y < Position.y)
                    {
                        Position.y = p.Position.y + p.Size.y + Scale.y;
                        SafePosition = Position;
                        if(StartPosition == Vector3.zero){
                            StartPosition = SafePosition;
                        }

                        Gravity = 0;
                        Grounded = true;
                        
                        switch (p.Index){
                            case 0:
                                AutoSpeed.x = 50;
                                break;

                            case 1:
                                AutoSpeed.x = -50;
                                break;

                            case 2:
                                AutoSpeed.z = 50;
                                break;

                            case 3:
                                AutoSpeed.z = -50;
                                break;
                        }
                        SolidPointsY.x = 1;
                    }
                    else
                    {
                        Position.y = p.Position.y - p.Size.y - Scale.y;
                        SolidPointsY.y = 1;
                        Gravity = 0;
                    }
                    break;
                
                // An upright cylinder. The horizontal distance in xz must be under Size.z +
                // Scale.z before the top or bottom handling applies, so the corners of the box are
                // ignored.
                case 5:
                    if(Vector2.Distance(new Vector2(p.Position.x, p.Position.z), new Vector2(Position.x, Position.z)) < p.Size.z + Scale.z){
                        if (p.Position.y < Position.y)
                        {
                            Position.y = p.Position.y + p.Size.y + Scale.y;
                            SafePosition = Position;
                            if(StartPosition == Vector3.zero){
                                StartPosition = SafePosition;
                            }

                            Gravity = 0;
                            Grounded = true;
                            SolidPointsY.x = 1;
                        }
                        else
                        {
                            Position.y = p.Position.y - p.Size.y - Scale.y;
                            SolidPointsY.y = 1;
                            Gravity = 0;
                        }
                    }
                    break;
                
                case 6:
                    // A slope. It is only handled while the object is falling or at rest and its
                    // bottom is not below the slope's base. hdist is measured from the low edge,
                    // so Index 0 rises toward +x, 1 toward -x, 2 toward +z and 3 toward -z, and
                    // maxdist is the full width.
                    if(Gravity <= 0 && (p.Position.y - p.Size.y) <= (Position.y - Scale.y)){
                        //p.index diz a direção
                        switch (p.Index){
                            case 0:
                                SetSlopePositionY((Position.x - (p.Position.x - p.Size.x)), p, p.Size.x * 2);
                                break;
                            
                            case 1:
                                SetSlopePositionY(((p.Position.x + p.Size.x) - Position.x), p, p.Size.x * 2);
                                break;

                            case 2:
                                SetSlopePositionY((Position.z - (p.Position.z - p.Size.z)), p, p.Size.z * 2);
                                break;

                            case 3:
                                SetSlopePositionY(((p.Position.z + p.Size.z) - Position.z), p, p.Size.z * 2);
                                break;
                        }
                    }
                    break;
                
                case 7:
                    // Touching a type 7 platform joins the group numbered p.Index. The null check
                    // stops the object from being added to the group's list more than once while
                    // it stays in contact.
                    if(!CurrentMPGroup){
                        CurrentMPGroup = PlatControlRef.MovingPlatformGroups[p.Index];
                        MPlatformList = CurrentMPGroup.MovingPlatformsList;
                        CurrentMPGroup.PObjectsList.Add(this);
                    }
                    break;
                
                case 8:
                    // A spinning disc, tested as a circle in xz like type 5.
                    float rotdist = Vector2.Distance(new Vector2(p.Position.x, p.Position.z), new Vector2(Position.x, Position.z));
                    if(rotdist < p.Size.z + Scale.z){
                        if (p.Position.y < Position.y)
                        {
                            Position.y = p.Position.y + p.Size.y + Scale.y;
                            SafePosition = Position;
                            if(StartPosition == Vector3.zero){
                                StartPosition = SafePosition;
                            }

                            Gravity = 0;
                            Grounded = true;
                            if (CurrentRotPlat != p){
                                CurrentRotPlat = p;
                            }

                            // A quarter turn in radians from the direction to the centre gives the
                            // tangent, which Sin and Cos turn into the push.
                            float angle = (Mathf.Atan2(p.Position.z - Position.z, p.Position.x - Position.x)) + Mathf.PI / 2;
                            RotPlatRotation = rotdist;
                            // Index 0 reverses the spin. For example, with the object d units
                            // along +x from the centre, Atan2(0, -d) is π, plus π/2 gives 3π/2, so
                            // AutoSpeed.z is -100 and AutoSpeed.x is about 0, or +100 on z for
                            // Index 0.
                            float xSpeed = 100, zSpeed = 100;
                            if(p.Index == 0){
                                xSpeed *= -1;
                                zSpeed *= -1;
                            }
                            
                            AutoSpeed.z = (Mathf.Sin(angle) * zSpeed);
                            AutoSpeed.x = (Mathf.Cos(angle) * xSpeed);

                            SolidPointsY.x = 1;
                        }
                        else
                        {
                            Position.y = p.Position.y - p.Size.y - Scale.y;
                            SolidPointsY.y = 1;
                            Gravity = 0;
                        }
                    }
                    break;
                
                case 9:
                    // A bounce pad. Gravity is negative when the object lands on it, so the
                    // negative factor turns it upward: -500 becomes 400, or 550 with
                    // EspButtonPressed, capped at 1000. Grounded is not set, so the object leaves
                    // it instead of resting.
                    if (p.Position.y < Position.y)
                    {
                        Position.y = p.Position.y + p.Size.y + Scale.y;
                        SafePosition = Position;
                        if(StartPosition == Vector3.zero){
                            StartPosition = SafePosition;
                        }

                        if (EspButtonPressed){
                            Gravity = Mathf.Min(1000, Gravity * -1.1f);
                        }else {
                            Gravity = Mathf.Min(1000, Gravity * -0.8f);
                        }
                        SolidPointsY.x = 1;
                    }
                    else
                    {
                        Position.y = p.Position.y - p.Size.y - Scale.y;
                        SolidPointsY.y = 1;
                        Gravity = 0;
                    }
                    break;
                
                case 10:
                    // Solid only while Index is below 5. Every call that lands the object raises
                    // Index, including each frame spent resting on it, since the y test is
                    // inclusive. After five such calls, the platform no longer stops the object.
                    if (p.Index < 5)
                    {
                        if (p.Position.y < Position.y)
                        {
                            Position.y = p.Position.y + p.Size.y + Scale.y;
                            SafePosition = Position;
                            if(StartPosition == Vector3.zero){
                                StartPosition = SafePosition;
                            }

                            Gravity = 0;
                            p.Index++;
                            Grounded = true;
                            SolidPointsY.x = 1;
                        }
                        else
                        {
                            Position.y = p.Position.y - p.Size.y - Scale.y;
                            SolidPointsY.y = 1;
                            Gravity = 0;
                        }
                    }
                    break;

                // Any other type behaves as a solid box, the same as type 0.
                default:
                    if (p.Position.y < Position.y)
                    {
                        Position.y = p.Position.y + p.Size.y + Scale.y;
                        SafePosition = Position;
                        if(StartPosition == Vector3.zero){
                            StartPosition = SafePosition;
                        }

                        Gravity = 0;
                        Grounded = true;
                        SolidPointsY.x = 1;
                    }
                    else
                    {
                        Position.y = p.Position.y - p.Size.y - Scale.y;
                        SolidPointsY.y = 1;
                        Gravity = 0;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The surface height uses the x and z offsets on a sphere of radius Size.y, y = centre +
    /// sqrt(r² − dx² − dz²) + Scale.y. For example, r = 10, dx = 6 and dz = 0 gives the centre plus
    /// 8 plus Scale.y. Once the offset passes r, the sphere is released.
    /// </summary>
    void SetSpherePosition(Platform p, float dist){
        float heightSquared = Mathf.Pow(p.Size.y, 2) - Mathf.Pow(p.Position.x - Position.x, 2) - Mathf.Pow(p.Position.z - Position.z, 2);
        if (heightSquared >= 0)
        {
            float height = Mathf.Sqrt(heightSquared);
            Position.y = p.Position.y + height + Scale.y;
        }
        else
        {
            CurrentSphere = null;
        }
    }

    /// <summary>
    /// The object snaps to the surface when its bottom is below the surface at hdist, or when it is
    /// already on this slope. For example, p.Position.y 50, Size.y 50, SlopeFactor 0.5 and hdist 40
    /// give a base of 0 and a surface 20 above it, so Position.y becomes Scale.y + 20. Outside 0 to
    /// maxdist, the height is clamped to the base or to the top.
    /// </summary>
    void SetSlopePositionY(float hdist, Platform p, float maxdist){
        if (hdist * p.SlopeFactor > (Position.y - (p.Position.y - p.Size.y) - Scale.y) || CurrentSlope == p)
        {
            Position.y = (p.Position.y - p.Size.y + Scale.y) + (hdist * p.SlopeFactor);

            if (hdist < 0)
            {
                Position.y = p.Position.y - p.Size.y + Scale.y;
            }
            else if (hdist > maxdist)
            {
                Position.y = p.Position.y + p.Size.y + Scale.y;
            }

            SafePosition = Position;
            if(StartPosition == Vector3.zero){
                StartPosition = SafePosition;
            }

            Gravity = 0;
            Grounded = true;
            // Setting CurrentSlope keeps the snap on while the object walks downhill, where its
            // bottom is above the surface. It stays set until the jump branch in Update clears it.
            CurrentSlope = p;
            SolidPointsY.x = 1;
        }
    }

    /// <summary>
    /// For a slope rising along z, the side is only blocked on x where the surface is more than 10
    /// units above the object's bottom. A surface 25 above blocks, while one 8 above is left for
    /// SetSlopePositionY to climb.
    /// </summary>
    void SetSlopePositionX(float zdist, Platform p)
    {
        if (zdist * p.SlopeFactor > Position.y - (p.Position.y - p.Size.y) - Scale.y + 10)
        {
            if (p.Position.x < Position.x)
            {
                Position.x = p.Position.x + p.Size.x + Scale.x;
                SolidPointsX.x = 1;
            }
            else
            {
                Position.x = p.Position.x - p.Size.x - Scale.x;
                SolidPointsX.y = 1;
            }
        }
    }

    /// <summary>
    /// The same rule for a slope rising along x, blocking movement on z.
    /// </summary>
    void SetSlopePositionZ(float xdist, Platform p)
    {
        if (xdist * p.SlopeFactor > Position.y - (p.Position.y - p.Size.y) - Scale.y + 10)
        {
            if (p.Position.z < Position.z)
            {
                Position.z = p.Position.z + p.Size.z + Scale.z;
                SolidPointsZ.x = 1;
            }
            else
            {
                Position.z = p.Position.z - p.Size.z - Scale.z;
                SolidPointsZ.y = 1;
            }
        }
    }

    /// <summary>
    /// The test is strict on z and y and inclusive on x, mirroring CheckYCollisions for the
    /// horizontal push-out.
    /// </summary>
    public void CheckXCollisions(Platform p)
    {
        if (Mathf.Abs(p.Position.z - Position.z) < p.Size.z + Scale.z && Mathf.Abs(p.Position.y - Position.y) < p.Size.y + Scale.y
            && Mathf.Abs(p.Position.x - Position.x) <= p.Size.x + Scale.x)
        {
            switch (p.Type)
            {
               case 0:
                    if (p.Position.x < Position.x)
                    {
                        Position.x = p.Position.x + p.Size.x + Scale.x;
                        SolidPointsX.x = 1;
                    }
                    else
                    {
                        Position.x = p.Position.x - p.Size.x - Scale.x;
                        SolidPointsX.y = 1;
                    }
                    break;
                
                case 1:
                    // A sphere blocks sideways only when the object's bottom is below the sphere's
                    // centre height, where it is treated as a cylinder. Higher up, the y pass
                    // places the object on the sphere.
                    if(Position.y - Scale.y < p.Position.y){
                        SetCilinderPosition(p);
                    }
                    break;
                
                case 2:
                    if (p.Position.x < Position.x)
                    {
                        Position.x = p.Position.x + p.Size.x + Scale.x;
                        SolidPointsX.x = 1;
                    }
                    else
                    {
                        Position.x = p.Position.x - p.Size.x - Scale.x;
                        SolidPointsX.y = 1;
                    }
                    break;
                
                case 3:
                    SetSlowPlatform();
                    break;
                
                case 5:
                    SetCilinderPosition(p);
                    break;
                
                case 6:
                    // For slopes rising along x, only the high end acts as a wall: past +x for
                    // Index 0 and past -x for Index 1. Slopes rising along z block through
                    // SetSlopePositionX.
                    switch (p.Index){
                        case 0:
                            if(p.Position.x + p.Size.x < Position.x){
                                Position.x = p.Position.x + p.Size.x + Scale.x;
                                SolidPointsX.x = 1;
                            }
                            break;
                        
                        case 1:
                            if(p.Position.x - p.Size.x > Position.x){
                                Position.x = p.Position.x - p.Size.x - Scale.x;
                                SolidPointsX.x = 1;
                            }
                            break;
                        
                        case 2:
                            SetSlopePositionX((Position.z - (p.Position.z - p.Size.z)), p);
                            break;

                        case 3:
                            SetSlopePositionX(((p.Position.z + p.Size.z) - Position.z), p);
                            break;
                    }
                    break;

                case 7:
                    if(!CurrentMPGroup){
                        CurrentMPGroup = PlatControlRef.MovingPlatformGroups[p.Index];
                        MPlatformList = CurrentMPGroup.MovingPlatformsList;
                        CurrentMPGroup.PObjectsList.Add(this);
                    }
                    break;
                
                case 8:
                    SetCilinderPosition(p);
                    break;

                default:
                    if (p.Position.x < Position.x)
                    {
                        Position.x = p.Position.x + p.Size.x + Scale.x;
                        SolidPointsX.x = 1;
                    }
                    else
                    {
                        Position.x = p.Position.x - p.Size.x - Scale.x;
                        SolidPointsX.y = 1;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Any downward or zero Gravity becomes -0.1, so the object sinks very slowly. Speed and
    /// MaxSpeed are set to 50, and nothing in this file sets them back. Grounded lets the jump
    /// branch in Update fire from inside the zone.
    /// </summary>
    public void SetSlowPlatform(){
        if (Gravity <= 0)
        {
            Gravity = -0.1f;
        }

        Speed = 50;
        MaxSpeed = 50;
        Grounded = true;
    }

    /// <summary>
    /// Mirrors CheckXCollisions with x and z swapped. For slopes, Index 0 and 1 rise along x and go
    /// through SetSlopePositionZ, while 2 and 3 block at their high ends.
    /// </summary>
    public void CheckZCollisions(Platform p)
    {
        if (Mathf.Abs(p.Position.y - Position.y) < p.Size.y + Scale.y && Mathf.Abs(p.Position.x - Position.x) < p.Size.x + Scale.x
            && Mathf.Abs(p.Position.z - Position.z) <= p.Size.z + Scale.z)
            {
                switch (p.Type)
                {
                    case 0:
                    if (p.Position.z < Position.z)
                    {
                        Position.z = p.Position.z + p.Size.z + Scale.z;
                        SolidPointsZ.x = 1;
                    }
                    else
                    {
                        Position.z = p.Position.z - p.Size.z - Scale.z;
                        SolidPointsZ.y = 1;
                    }
                    break;
                
                    case 1:
                    if(Position.y - Scale.y < p.Position.y){
                        SetCilinderPosition(p);
                    }
                    break;
                    
                    case 2:
                    if (p.Position.z < Position.z)
                    {
                        Position.z = p.Position.z + p.Size.z + Scale.z;
                        SolidPointsZ.x = 1;
                    }
                    else
                    {
                        Position.z = p.Position.z - p.Size.z - Scale.z;
                        SolidPointsZ.y = 1;
                    }
                    break;
                    
                    case 3:
                    SetSlowPlatform();
                    break;
                    
                    case 5:
                    SetCilinderPosition(p);
                    break;
                    
                    case 6:
                    switch (p.Index){
                        case 0:
                            SetSlopePositionZ((Position.x - (p.Position.x - p.Size.x)), p);
                            break;
                        
                        case 1:
                            SetSlopePositionZ(((p.Position.x + p.Size.x) - Position.x), p);
                            break;

                        case 2:
                            if(p.Position.z + p.Size.z < Position.z){
                                Position.z = p.Position.z + p.Size.z + Scale.z;
                                SolidPointsZ.x = 1;
                            }
                            break;

                        case 3:
                            if(p.Position.z - p.Size.z > Position.z){
                                Position.z = p.Position.z - p.Size.z - Scale.z;
                                SolidPointsZ.x = 1;
                            }
                            break;
                    }
                    break;

                    case 7:
                    if(!CurrentMPGroup){
                        CurrentMPGroup = PlatControlRef.MovingPlatformGroups[p.Index];
                        MPlatformList = CurrentMPGroup.MovingPlatformsList;
                        CurrentMPGroup.PObjectsList.Add(this);
                    }
                    break;
                    
                    case 8:
                    SetCilinderPosition(p);
                    break;

                    default:
                    if (p.Position.z < Position.z)
                    {
                        Position.z = p.Position.z + p.Size.z + Scale.z;
                        SolidPointsZ.x = 1;
                    }
                    else
                    {
                        Position.z = p.Position.z - p.Size.z - Scale.z;
                        SolidPointsZ.y = 1;
                    }
                    break;

                    
                }
            }
    }

    /// <summary>
    /// Moving platforms are always solid boxes. The extra 0.01 leaves the object just outside the
    /// inclusive x test, so the next pass does not detect the same contact again.
    /// </summary>
    public void CheckMPXCollisions(MovingPlatform p){
        if (Mathf.Abs(p.Position.z - Position.z) < p.Size.z + Scale.z && Mathf.Abs(p.Position.y - Position.y) < p.Size.y + Scale.y
            && Mathf.Abs(p.Position.x - Position.x) <= p.Size.x + Scale.x){
            //normal
            
            if (p.Position.x < Position.x)
            {
                Position.x = p.Position.x + p.Size.x + Scale.x + 0.01f;
                SolidPointsX.x = 1;
            }
            else
            {
                Position.x = p.Position.x - p.Size.x - Scale.x - 0.01f;
                SolidPointsX.y = 1;
            }
        }
    }

    /// <summary>
    /// The same push-out on z, with the 0.01 gap for the same reason.
    /// </summary>
    public void CheckMPZCollisions(MovingPlatform p){
        if(Mathf.Abs(p.Position.y - Position.y) < p.Size.y + Scale.y && Mathf.Abs(p.Position.x - Position.x) < p.Size.x + Scale.x
            && Mathf.Abs(p.Position.z - Position.z) <= p.Size.z + Scale.z){
                //normal
                
                if(p.Position.z < Position.z){
                    Position.z = p.Position.z + p.Size.z + Scale.z + 0.01f;
                    SolidPointsZ.x = 1;
                }else{
                    Position.z = p.Position.z - p.Size.z - Scale.z - 0.01f;
                    SolidPointsZ.y = 1;
                }
        }
    }

    /// <summary>
    /// The footprint test on x and z decides between riding and leaving. Inside the footprint, the
    /// inclusive y test then lands or blocks the object, with p.Index choosing the behaviour.
    /// SetPhysicObject returns the offset kept in MPlatformDistance.
    /// </summary>
    public void CheckMPYCollisions(MovingPlatform p){
        if(Mathf.Abs(p.Position.x - Position.x) < p.Size.x + Scale.x && Mathf.Abs(p.Position.z - Position.z) < p.Size.z + Scale.z){
            
            if(Mathf.Abs(p.Position.y - Position.y) <= (p.Size.y + Scale.y)){

                switch (p.Index)
                {
                    case 0:
                        //normal
                        
                        if(p.Position.y < Position.y){
                            Position.y = p.Position.y + p.Size.y + Scale.y;
                            SafePosition = Position;
                            if(StartPosition == Vector3.zero){
                                StartPosition = SafePosition;
                            }

                            Gravity = 0;
                            Grounded = true;
                            // TopObjects goes up only on the first landing on a given platform,
                            // and goes down on leaving, so repeat landings do not count twice. A
                            // platform stepped off straight onto this one counts one fewer.
                            if(CurrentMPlatform != p){
                                if(CurrentMPlatform){
                                    CurrentMPlatform.TopObjects--;
                                }
                                p.TopObjects++;
                            }
                            CurrentMPlatform = p;
                            MPlatformDistance = p.SetPhysicObject(this);
                            SolidPointsY.x = 1;
                        }else{
                            Position.y = p.Position.y - p.Size.y - Scale.y;
                            SolidPointsY.y = 1;
                            Gravity = 0;
                        }
                        break;

                    case 1:
                        //engrenagem
                        if(p.Position.y < Position.y){
                            Position.y = p.Position.y + p.Size.y + Scale.y;
                            SafePosition = Position;
                            if(StartPosition == Vector3.zero){
                                StartPosition = SafePosition;
                            }
                            if(CurrentMPlatform != p){
                                if(CurrentMPlatform){
                                    CurrentMPlatform.TopObjects--;
                                }
                                p.TopObjects++;
                                //velocidade que o objeto entra influencia no sentido que a engrenagem vai pro lado oposto
                                p.NormalSpeedDirections.y += (int)(Gravity * 0.01f);
                                if(p.NormalSpeedDirections.y > 1){
                                    p.NormalSpeedDirections.y = 1;
                                }else if(p.NormalSpeedDirections.y < -5){
                                    p.NormalSpeedDirections.y = - 5;
                                }
                                p.SpeedDirections.y = p.NormalSpeedDirections.y;
                            }
                            CurrentMPlatform = p;
                            MPlatformDistance = p.SetPhysicObject(this);
                            // Gravity is zeroed after the direction change above, because that
                            // change reads the speed the object had when it arrived.
                            Gravity = 0;
                            Grounded = true;
                            SolidPointsY.x = 1;
                            
                        }else{
                            Position.y = p.Position.y - p.Size.y - Scale.y;
                            SolidPointsY.y = 1;
                            Gravity = 0;
                        }
                        break;

                    default:
                        if(p.Position.y < Position.y){
                            Position.y = p.Position.y + p.Size.y + Scale.y;
                            SafePosition = Position;
                            if(StartPosition == Vector3.zero){
                                StartPosition = SafePosition;
                            }

                            Gravity = 0;
                            Grounded = true;
                            if(CurrentMPlatform != p){
                                if(CurrentMPlatform){
                                    CurrentMPlatform.TopObjects--;
                                }
                                p.TopObjects++;
                            }
                            CurrentMPlatform = p;
                            MPlatformDistance = p.SetPhysicObject(this);
                            SolidPointsY.x = 1;
                        }else{
                            Position.y = p.Position.y - p.Size.y - Scale.y;
                            SolidPointsY.y = 1;
                            Gravity = 0;
                        }
                        break;
                }
            }
        }
        else{
            // Outside the footprint, if this platform is the one being ridden, the object leaves
            // it and lowers its rider count.
            foreach(MovingPlatform mp in MPlatformList){
                if(mp.Equals(p)){
                    if(CurrentMPlatform == mp){
                        CurrentMPlatform.TopObjects--;
                        CurrentMPlatform = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inside the radius in xz, the object is pushed out along the line through the centre to
    /// radius + 0.1. ang points from the object to the centre, so subtracting places it on the far
    /// side. For example, a centre at (0,0), object at (3,0), Size 5 and Scale 1 give x = 6.1. X
    /// uses Size.x + Scale.x and z uses Size.z + Scale.z.
    /// </summary>
    public void SetCilinderPosition(Platform p){
        if(Vector2.Distance(new Vector2(p.Position.x, p.Position.z), new Vector2(Position.x, Position.z)) < p.Size.z + Scale.z){
            float ang = Mathf.Atan2(p.Position.z - Position.z, p.Position.x - Position.x);
            Position.z = p.Position.z - (Mathf.Sin(ang) * (p.Size.z + Scale.z + 0.1f));
            Position.x = p.Position.x - (Mathf.Cos(ang) * (p.Size.x + Scale.x + 0.1f));
        }
    }

    /// <summary>
    /// Sets x directly, resolves only x collisions, and writes the transform at once. QuadIndex is
    /// not recomputed.
    /// </summary>
    public void SetXPosition(float x){
        Position.x = x;
        foreach (Platform p in PlatControlRef.PlatformQuads[QuadIndex.x][QuadIndex.y][QuadIndex.z])
        {
            CheckXCollisions(p);
        }
        foreach (MovingPlatform m in MPlatformList)
        {
            CheckMPXCollisions(m);
        }
        transform.position = Position;
    }

    public void SetZPosition(float z){
        Position.z = z;
        foreach (Platform p in PlatControlRef.PlatformQuads[QuadIndex.x][QuadIndex.y][QuadIndex.z])
        {
            CheckZCollisions(p);
        }
        foreach (MovingPlatform m in MPlatformList)
        {
            CheckMPZCollisions(m);
        }
        transform.position = Position;
    }

    /// <summary>
    /// Used by Update to ride a moving platform. The y pass here can land the object again on that
    /// platform and refresh MPlatformDistance.
    /// </summary>
    public void SetYPosition(float y){
        Position.y = y;
        foreach (Platform p in PlatControlRef.PlatformQuads[QuadIndex.x][QuadIndex.y][QuadIndex.z])
        {
            CheckYCollisions(p);
        }
        foreach (MovingPlatform m in MPlatformList)
        {
            CheckMPYCollisions(m);
        }
        transform.position = Position;
    }

    /// <summary>
    /// Clamps a cell index into [min, max]. For example, 7 with max 4 gives 4, and -1 gives 0.
    /// </summary>
    int SetQuadIndex(int quad, int min, int max){
        if(quad < min){
            quad = min;
        }
        else if(quad > max){
            quad = max;
        }
        return quad;
    }

    /// <summary>
    /// Moves x, then z, then y by the given speeds times deltaTime, and stops at the first axis
    /// that overlaps anything. The overlapping position is kept without a push-out, Grounded is set
    /// even for a sideways hit, and the cell indices of the remaining axes are not updated.
    /// </summary>
    public void MoveOneTime(float speedx, float speedy, float speedz){
        Position.x += speedx * Time.deltaTime;
        if(CheckSimpleCollisions()){
            Grounded = true;
            return;
        }
        QuadIndex.x = SetQuadIndex((int)(transform.position.x / PlatControlRef.QuadSize.x), 0, PlatControlRef.PlatformQuads.Length - 1);
        
        Position.z += speedz * Time.deltaTime;
        if(CheckSimpleCollisions()){
            Grounded = true;
            return;
        }
        QuadIndex.z = SetQuadIndex((int)(transform.position.z / PlatControlRef.QuadSize.z), 0, PlatControlRef.PlatformQuads[0][0].Length - 1);
        
        Position.y += speedy * Time.deltaTime;
        if(CheckSimpleCollisions()){
            Grounded = true;
            return;
        }
        QuadIndex.y = SetQuadIndex((int)(transform.position.y / PlatControlRef.QuadSize.y), 0, PlatControlRef.PlatformQuads[0].Length - 1);

    }

    /// <summary>
    /// A yes-or-no overlap test, inclusive on every axis. Types without a case, such as slow zones,
    /// conveyors and bounce pads, count as hits through default. Type 7 joins its group but does
    /// not count as a hit.
    /// </summary>
    public bool CheckSimpleCollisions(){

        foreach (Platform p in PlatControlRef.PlatformQuads[QuadIndex.x][QuadIndex.y][QuadIndex.z])
        {
            if(Mathf.Abs(p.Position.y - Position.y) <= (p.Size.y + Scale.y) && Mathf.Abs(p.Position.x - Position.x) <= (p.Size.x + Scale.x) && Mathf.Abs(p.Position.z - Position.z) <= (p.Size.z + Scale.z)){

                switch (p.Type){
                    case 0:
                        return true;
                    
                    case 1:
                        // Unlike CheckYCollisions, the distance here is taken from the object's
                        // centre, not its bottom point.
                        float dist = Vector3.Distance(p.Position, Position);

                        if (dist < p.Size.x){
                            return true;
                        }
                        break;
                    
                    case 5:
                        if(Vector2.Distance(new Vector2(p.Position.x, p.Position.z), new Vector2(Position.x, Position.z)) < p.Size.z + Scale.z){
                            return true;
                        }
                        break;
                    
                    case 6:
                        switch (p.Index){
                            case 0:
                                // These are the same surface-height comparisons as in
                                // SetSlopePositionY, without the 10-unit margin that the side
                                // checks use.
                                if((Position.x - (p.Position.x - p.Size.x)) * p.SlopeFactor > Position.y - (p.Position.y - p.Size.y) - Scale.y){
                                    return true;
                                }
                                break;
                            
                            case 1:
                                if((p.Position.x + p.Size.x - Position.x) * p.SlopeFactor > Position.y - (p.Position.y - p.Size.y) - Scale.y){
                                    return true;
                                }
                                break;

                            case 2:
                                if((Position.z - (p.Position.z - p.Size.z)) * p.SlopeFactor > Position.y - (p.Position.y - p.Size.y) - Scale.y){
                                    return true;
                                }
                                break;

                            case 3:
                                if((p.Position.z + p.Size.z - Position.z) * p.SlopeFactor > Position.y - (p.Position.y - p.Size.y) - Scale.y){
                                    return true;
                                }
                                break;
                        }
                        break;

                    case 7:
                        if(!CurrentMPGroup){
                            CurrentMPGroup = PlatControlRef.MovingPlatformGroups[p.Index];
                            MPlatformList = CurrentMPGroup.MovingPlatformsList;
                            CurrentMPGroup.PObjectsList.Add(this);
                        }
                        break;
                    
                    case 8:
                        float rotdist = Vector2.Distance(new Vector2(p.Position.x, p.Position.z), new Vector2(Position.x, Position.z));
                        if(rotdist < p.Size.z + Scale.z){
                            return true;
                        }
                        break;

                    default:
                        return true;
                }
            }
        }
        
        // Moving platforms count as hits on any box overlap, after the static platforms in the
        // cell have been checked.
        foreach (MovingPlatform p in MPlatformList)
        {
            if(Mathf.Abs(p.Position.y - this.Position.y) <= (p.Size.y + this.Scale.y) && Mathf.Abs(p.Position.x - this.Position.x) <= (p.Size.x + this.Scale.x) && Mathf.Abs(p.Position.z - this.Position.z) <= (p.Size.z + this.Scale.z)){

                return true;
                
            }       
        }

        return false;
    }
}
