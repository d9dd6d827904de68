/// <summary>
/// NPC behaviour state StopState.
/// </summary>
public class StopState : State
{
}
