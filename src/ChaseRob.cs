/// <summary>
/// Runs after the victim until it is close enough to rob.
/// </summary>
public class ChaseRob : ChaseAttack
{
}
