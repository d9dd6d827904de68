using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A square cell of a space. centered holds the entities standing in it, controlled the entities
/// whose local range covers it, so a player sees exactly the entities controlling its own sector.
/// </summary>
public class Sector
{
    public Transform spaceT;
    public int x;
    public int z;
    public HashSet<ShEntity> centered = new HashSet<ShEntity>();
    public HashSet<ShEntity> controlled = new HashSet<ShEntity>();

    /// <summary>
    /// A new sector is queued for the next cleanup check.
    /// </summary>
    public Sector(Transform spaceT, int x, int z, MultiDictionary<Transform, int, int, Sector> checkSectors)
    {
        this.spaceT = spaceT;
        this.x = x;
        this.z = z;
        checkSectors[spaceT, x, z] = this;
    }

    /// <summary>
    /// True while a connected player's range covers this sector.
    /// </summary>
    public bool PlayerControlled()
    {
        foreach (ShEntity e in controlled)
        {
            ShPlayer player = e as ShPlayer;
            if (player && !player.svPlayer.IsServerside())
            {
                return true;
            }
        }
        return false;
    }

    public bool IsSameSector(Sector other)
    {
        return other != null && spaceT == other.spaceT && x == other.x && z == other.z;
    }

    public void GetSectorLimits(int range, out int minX, out int maxX, out int minZ, out int maxZ)
    {
        minX = x - range;
        maxX = x + range;
        minZ = z - range;
        maxZ = z + range;
    }
}
