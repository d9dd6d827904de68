/// <summary>
/// Goes back to where it was placed and stands there.
/// </summary>
public class StopState : State
{
    public override void EnterState()
    {
        base.EnterState();
        svPlayer.ReturnToOrigin();
    }

    public override void UpdateState()
    {
        if (!Follow())
        {
            svPlayer.LookAt(svPlayer.originalRotation);
        }
    }
}
