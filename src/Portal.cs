using UnityEngine;

/// <summary>
/// Hidden until an item is collected, then it grows back to its scene scale.
/// </summary>
public class Portal : MonoBehaviour
{
    public MazeCreator MC;
    public Vector3 Scale;

    // Start is called before the first frame update
    void Start()
    {
        Scale = transform.localScale;
        // Stores the authored scale and starts at scale 1 so it can grow back to it later.
        transform.localScale = Vector3.one;
    }

    // Update is called once per frame
    void Update()
    {
        if(MC.ItemCount >= 1)
        {
            gameObject.GetComponent<MeshRenderer>().enabled = true;

            if(transform.localScale.x < Scale.x)
            {
                // Grows 20% per frame; the next frame that reaches or passes the target sets it
                // exactly.
                transform.localScale *= 1.2f;
            }
            else
            {
                transform.localScale = Scale;
            }
        }
    }
}
