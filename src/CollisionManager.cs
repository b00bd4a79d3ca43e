using UnityEngine;

/// <summary>
/// PlatformMaker keeps a reference to it (CMREf); nothing calls into it.
/// </summary>
public class CollisionManager : MonoBehaviour
{
}
