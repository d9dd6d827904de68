/// <summary>
/// NPC behaviour state WaitState.
/// </summary>
public class WaitState : State
{
}
