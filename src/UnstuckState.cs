/// <summary>
/// NPC behaviour state UnstuckState.
/// </summary>
public class UnstuckState : State
{
}
