/*
 * Projectile that moves along its forward axis scaled by Speed until Grounded. Then it grows by
 * 500 per second, and once past 100 it shrinks back to 25 and deactivates.
 */
using UnityEngine;

public class Shot : PhysicObject
{
    public override void Start()
    {
        base.Start();
    }

    public override void Update()
    {
        if (Grounded)
        {
            transform.localScale += new Vector3(500, 500, 500) * Time.deltaTime;
            if (transform.localScale.x > 100)
            {
                transform.localScale = new Vector3(25, 25, 25);
                gameObject.SetActive(false);
                // Clearing Grounded lets a reactivated shot fly again.
                Grounded = false;
            }
        }
        else
        {
            MoveOneTime(transform.forward.x * Speed, transform.forward.y * Speed, transform.forward.z * Speed);
        }

        transform.position = Position;
    }
}
