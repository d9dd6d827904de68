/// <summary>
/// NPC behaviour state AttackState.
/// </summary>
public class AttackState : State
{
}
