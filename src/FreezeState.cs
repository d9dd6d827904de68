/// <summary>
/// NPC behaviour state FreezeState.
/// </summary>
public class FreezeState : State
{
}
