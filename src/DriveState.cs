/// <summary>
/// NPC behaviour state DriveState.
/// </summary>
public class DriveState : State
{
}
