using UnityEngine;

/// <summary>
/// Eases its car to the right and stops there for a while.
/// </summary>
public class PullOverState : WaitState
{
    public override bool EnterTest()
    {
        return player.IsDriving();
    }

    public override void EnterState()
    {
        base.EnterState();
        player.curVehicle.input = new Vector2(0.5f, 0f);
    }
}
