/// <summary>
/// NPC behaviour state WaypointState.
/// </summary>
public class WaypointState : State
{
}
