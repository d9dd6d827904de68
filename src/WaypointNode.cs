using UnityEngine;

/// <summary>
/// A point of a waypoint graph and the points it leads to.
/// </summary>
public class WaypointNode : MonoBehaviour
{
    public Transform t;
    public WaypointNode[] neighbors;

    public WaypointNode GetRandomNeighbor()
    {
        return neighbors[Random.Range(0, neighbors.Length)];
    }
}
