/// <summary>
/// Walks from node to node of its waypoint group.
/// </summary>
public class WaypointState : State
{
    public override void EnterState()
    {
        base.EnterState();
        svPlayer.SetAIMoveMode(MoveMode.Slow);
        svPlayer.GetPathToWaypoints();
    }

    public override void UpdateState()
    {
        if (!Follow())
        {
            svPlayer.GetNextWaypoint();
            svPlayer.GetPath(svPlayer.nextWaypoint.t.position);
        }
    }
}
