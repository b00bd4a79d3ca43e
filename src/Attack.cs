/*
 * Short-lived hit volume. While Enabled it stays put for 0.4 seconds, then turns itself off and
 * parks at (-1000, 0, -1000). Any Box it touches meanwhile is pushed or has its type changed.
 */
using UnityEngine;

public class Attack : MonoBehaviour
{
    public bool Enabled;
    private float Timer;

    public Vector2 Direction;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Enabled)
        {
            Timer += Time.deltaTime;
            if (Timer > 0.4f)
            {
                Enabled = false;
                transform.position = new Vector3(-1000, 0, -1000);
                Timer = 0;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag.Equals("Box"))
        {
            // A Direction.x of -99 or below selects ModifyType instead of a push; any other value
            // is passed to Move as the push direction.
            if (Direction.x > -99)
            {
                other.gameObject.GetComponent<WallC>().Move(Direction.x, Direction.y);
            }
            else
            {
                other.gameObject.GetComponent<WallC>().ModifyType();
            }
        }
    }
}
