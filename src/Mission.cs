using UnityEngine;
using System;

/// <summary>
/// A mission players vote for: the entity it brings into the world, and where.
/// </summary>
[Serializable]
public class Mission
{
    public byte index;
    public GameObject missionPrefab;
    public Transform location;
}
