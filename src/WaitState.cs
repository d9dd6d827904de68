using UnityEngine;

/// <summary>
/// Stands for a few seconds, then goes back to what ResetAI picks.
/// </summary>
public class WaitState : State
{
    public override void UpdateState()
    {
        if (Time.time > enterTime + 5f)
        {
            svPlayer.ResetAI();
        }
    }
}
