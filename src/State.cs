using UnityEngine;

/// <summary>
/// An NPC behaviour state; index is its StateIndex code. The plain State is the idle null state.
/// </summary>
public class State
{
    public const int ARRESTED = StateIndex.Arrested, ATTACK = StateIndex.Attack, DRIVE = StateIndex.Drive,
        FREEZE = StateIndex.Freeze, ROB = StateIndex.Rob, STOP = StateIndex.Stop, WAYPOINT = StateIndex.Waypoint;

    public int index;
    protected ShPlayer player;

    public void Initialize(ShPlayer player, int index)
    {
        this.player = player;
        this.index = index;
    }

    public virtual bool EnterTest()
    {
        return true;
    }

    public virtual void EnterState()
    {
        player.ResetInputs();
    }

    public virtual void UpdateState()
    {
    }

    public virtual void ExitState()
    {
    }
}
