using UnityEngine;

/// <summary>
/// Plain data for one static box, stored as centre Position and half-extent Size; slopes (Type 6)
/// also carry SlopeFactor.
/// </summary>
[System.Serializable]
public class Platform
{
    public Vector3 Size;
    public Vector3 Position;

    public int Type;
    public int Index;

    public float SlopeFactor;

    public int QueuePosition;

    public bool Enabled;

    public Platform(Vector3 position, Vector3 size,int type, int index)
    {
        Position = position;
        Size = size;
        Type = type;
        Index = index;

        // Type 6 is a slope: Index 0 or 1 rises along x, higher Index along z. A zero size on that
        // axis divides to infinity or NaN.
        if (Type == 6)
        {
            if (Index < 2)
            {
                SlopeFactor = size.y / size.x;
            }
            else
            {
                SlopeFactor = size.y / size.z;
            }
        }

        Enabled = true;
    }

    /// <summary>
    /// Same as the constructor above, plus the QueuePosition.
    /// </summary>
    public Platform(Vector3 position, Vector3 size, int type, int index, int queuePosition)
    {
        Position = position;
        Size = size;
        Type = type;
        Index = index;

        if (Type == 6)
        {
            if (Index < 2)
            {
                SlopeFactor = size.y / size.x;
            }
            else
            {
                SlopeFactor = size.y / size.z;
            }
        }

        QueuePosition = queuePosition;

        Enabled = true;
    }
}
