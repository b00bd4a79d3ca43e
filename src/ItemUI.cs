/*
 * Item slot icons. The Type 1 object clones itself into Types 2 to 10, each picks a cell of an
 * eight-column texture atlas, and its renderer turns on once MazeCreator counts that item.
 */
using UnityEngine;

public class ItemUI : MonoBehaviour
{
    public int Type;
    public MazeCreator MC;
    public MeshRenderer MSR;

    // Start is called before the first frame update
    void Start()
    {
        if (Type == 1)
        {
            Vector3 TempPos = transform.position;
            for (int i = 0; i < 9; i++)
            {
                Type++;
                transform.Translate(0, 0, -100);
                // Type is raised before each copy, so clones get 2 to 10 and, not being Type 1, do
                // not clone again.
                Instantiate(gameObject);
            }
            transform.position = TempPos;
            Type = 1;
        }

        // Types 1 to 8 fill the top row and Types 9 and 10 the next; for example, Type 9 maps to
        // (0, -0.125) and Type 3 to (0.25, 0).
        MSR.material.SetTextureOffset("_MainTexture",
                                        new Vector2((Type > 8) ? 0.125f * (Type - 9) : 0.125f * (Type - 1),
                                                    (Type > 8) ? -0.125f : 0));
    }

    void Update()
    {
        // The renderer is only ever switched on here, never off again.
        if (MC.Itens[Type - 1] > 0)
        {
            if (!MSR.enabled)
            {
                MSR.enabled = true;
            }
        }
    }
}
