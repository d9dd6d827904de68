/// <summary>
/// NPC behaviour state ChaseAttack.
/// </summary>
public class ChaseAttack : State
{
}
