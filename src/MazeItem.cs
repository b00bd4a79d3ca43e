/*
 * A pickup that shows the tile of the atlas chosen by Index. When a collider tagged Player enters
 * it, the next Update adds one to MC.ItemCount, sets slot Index-1 of MC.Itens and destroys the
 * pickup.
 */
using UnityEngine;

public class MazeItem : MonoBehaviour
{
    public int Index;
    private bool Catched;
    private float StartY;
    public MazeCreator MC;

    // Start is called before the first frame update
    void Start()
    {
        StartY = transform.position.y;

        // Index 1 to 8 use row 0 and 9 upward use row -0.125, so Index 10 gives offset (0.125,
        // -0.125). Index must be at least 1.
        if(Index > 8)
        {
            GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTexture", new Vector2(0.125f * (Index - 9), -0.125f));
        }
        else
        {
            GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTexture", new Vector2(0.125f * (Index -1), 0));
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(Catched)
        {
            MC.ItemCount += 1;
            MC.Itens[Index-1] = 1;
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag.Equals("Player"))
        {
            Catched = true;
        }
    }
}
