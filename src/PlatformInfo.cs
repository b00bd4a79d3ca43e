/*
 * Inspector values that PlatformControl reads as a platform's Type and Index.
 */
using UnityEngine;

public class PlatformInfo : MonoBehaviour
{
    public int Type;

    public int Index;
}
