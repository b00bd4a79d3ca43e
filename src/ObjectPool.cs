/*
 * Hands out inactive GameObjects from a fixed set in round-robin order and activates each one it
 * returns. The set comes from the inspector or, with GetChildren set, from this object's children.
 */
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
    public GameObject[] Objects;
    public Transform[] Transforms;
    public bool UseTransforms,GetChildren;
    public int Index,LastIndex;
    private void Start()
    {
        if (GetChildren)
        {
            Objects = new GameObject[transform.childCount];
            for (int i=0;i < Objects.Length;i++)
            {
                Objects[i] = transform.GetChild(i).gameObject;
            }
        }
        if (UseTransforms)
        {
            Transforms = new Transform[Objects.Length];
            for (int i=0;i<Transforms.Length;i++)
            {
                Transforms[i] = Objects[i].transform;
            }
        }
    }
    
    public GameObject ActiveObject()
    {
        // Scans forward from Index, wraps once to 0, and returns null only if every object is
        // active. For example, with three objects, Index 1 and objects 1 and 2 active, it
        // activates and returns object 0 and leaves Index at 1.
        while (Objects[Index].activeSelf)
        {
            Index++;
            if (Index >= Objects.Length)
            {
                Index = 0;
                while (Objects[Index].activeSelf)
                {
                    Index++;
                    if (Index >= Objects.Length)
                    {
                        Index = 0;
                        return null;
                    }
                }
            }
        }
        Objects[Index].SetActive(true);
        LastIndex = Index;
        Index++;
        if (Index >= Objects.Length)
        {
            Index = 0;
        }
        return Objects[LastIndex];
    }
}
