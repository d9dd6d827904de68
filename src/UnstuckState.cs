using UnityEngine;

/// <summary>
/// Backs away turning for a second, then goes back to what ResetAI picks.
/// </summary>
public class UnstuckState : State
{
    public override void EnterState()
    {
        base.EnterState();
        player.Controlled().input = new Vector2(1f, -1f);
    }

    public override void UpdateState()
    {
        if (Time.time > enterTime + 1f)
        {
            svPlayer.ResetAI();
        }
    }
}
