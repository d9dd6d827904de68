/// <summary>
/// NPC behaviour state RobState.
/// </summary>
public class RobState : State
{
}
