/// <summary>
/// Drives its car from node to node of the vehicle waypoints.
/// </summary>
public class DriveState : WaypointState
{
}
