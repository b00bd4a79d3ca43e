/*
 * Temporary trigger that destroys itself after 0.5 seconds. Meanwhile it deletes touched boxes
 * whose WallC Type matches its own, that are not moving and not already destroyed.
 */
using UnityEngine;

public class ColorColider : MonoBehaviour
{
    public int Type;
    private float Timer;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        Timer += Time.deltaTime;
        if (Timer > 0.5f)
        {
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag.Equals("Box"))
        {
            WallC TempWC = other.GetComponent<WallC>();
            if (TempWC.Type == Type && TempWC.MoveAxis == Vector3.zero && !TempWC.Destroied)
            {
                // A box within 10 units on both x and z is skipped. For example, offsets (5, 12)
                // delete it and offsets (5, 8) do not.
                if (!(Mathf.Abs(transform.position.x - other.transform.position.x) < 10 &&
                    Mathf.Abs(transform.position.z - other.transform.position.z) < 10))
                {
                    TempWC.Delete();
                }
            }
        }
    }
}
