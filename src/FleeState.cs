/// <summary>
/// Runs away from targetPlayer until it is out of reach.
/// </summary>
public class FleeState : State
{
    public override bool EnterTest()
    {
        return !svPlayer.IsTargetInvalid();
    }

    public override void EnterState()
    {
        base.EnterState();
        svPlayer.SetAIMoveMode(MoveMode.Fast);
    }

    public override void UpdateState()
    {
        if (svPlayer.IsTargetInvalid())
        {
            // Once the target is gone, ResetAI picks the next state.
            svPlayer.ResetAI();
        }
        else
        {
            // Aims 10 units past the player, directly away from the target, and is recomputed each
            // update; player at (0,0,0) and target at (3,0,4) give (-6,0,-8).
            svPlayer.GetPath(player.GetPosition() + (player.GetPosition() - svPlayer.targetPlayer.GetPosition()).normalized * 10f);
            Follow();
        }
    }
}
