using UnityEngine;

/// <summary>
/// A graph of waypoints NPCs walk or drive on, and where they are spawned.
/// </summary>
public class WaypointGroup : MonoBehaviour
{
    public Transform waypointT;
    public int layerMask = -1;
    public float range = 50f;

    public void SpawnRandom(int x, int z, float wantedChance, float criminalChance)
    {
    }
}
