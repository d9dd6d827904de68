/// <summary>
/// Stands cuffed; once uncuffed (sent to jail) it goes back to what ResetAI picks.
/// </summary>
public class ArrestedState : State
{
    public override void UpdateState()
    {
        if (!player.IsHandcuffed())
        {
            svPlayer.ResetAI();
        }
    }
}
