/// <summary>
/// Holds its hands up for a while, unless it is cuffed.
/// </summary>
public class FreezeState : WaitState
{
    public override bool EnterTest()
    {
        return !player.IsHandcuffed();
    }

    public override void EnterState()
    {
        base.EnterState();
        svPlayer.SvTrySetEquipable(player.gameMan.surrender.index);
    }
}
