using UnityEngine;

/// <summary>
/// Threatens the victim with hands up, views its inventory and takes its money two seconds later
/// and leaves it after ten.
/// </summary>
public class RobState : AttackState
{
    public override void EnterState()
    {
        base.EnterState();
        if (InRange())
        {
            svPlayer.SvHandsUp(svPlayer.targetPlayer.ID);
        }
    }

    protected override void Act(float distance)
    {
        if (Time.time > enterTime + 10f)
        {
            svPlayer.SetState(StateIndex.Wait);
        }
        else if (!player.otherEntity && Time.time > enterTime + 2f)
        {
            svPlayer.SvRob(svPlayer.targetPlayer.ID);
            svPlayer.SvTransferView(DeltaInv.OtherToMe, player.gameMan.money.index, svPlayer.targetPlayer.playerInventory.MyMoneyCount());
        }
    }

    public override void ExitState()
    {
        if (player.otherEntity)
        {
            svPlayer.SvStopInventory();
        }
    }
}
