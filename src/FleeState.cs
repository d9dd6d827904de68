/// <summary>
/// NPC behaviour state FleeState.
/// </summary>
public class FleeState : State
{
}
