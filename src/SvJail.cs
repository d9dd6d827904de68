using UnityEngine;

/// <summary>
/// Server half of the jail: where jailed players are put.
/// </summary>
public class SvJail : SvEntity
{
    public Transform jailSpawn;
}
