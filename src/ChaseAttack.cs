/// <summary>
/// Runs after targetPlayer until it is in range, then attacks (ChaseRob: robs).
/// </summary>
public class ChaseAttack : AttackState
{
    public override void UpdateState()
    {
        if (svPlayer.IsTargetInvalid())
        {
            svPlayer.SetState(StateIndex.Wait);
        }
        else if (InRange())
        {
            svPlayer.SetState(index - 1);
        }
        else
        {
            svPlayer.GetPath(svPlayer.targetPlayer.GetPosition());
            Follow();
        }
    }
}
