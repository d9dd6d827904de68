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
    protected SvPlayer svPlayer;
    protected float enterTime;
    float lastMoved;
    Vector3 lastPosition;

    public void Initialize(ShPlayer player, int index)
    {
        this.player = player;
        this.index = index;
        svPlayer = player.svPlayer;
    }

    public virtual bool EnterTest()
    {
        return true;
    }

    /// <summary>
    /// Stops what the NPC controls and starts the state's clock.
    /// </summary>
    public virtual void EnterState()
    {
        ShMovable movable = player.Controlled();
        if (movable)
        {
            movable.ResetInputs();
        }
        enterTime = lastMoved = Time.time;
    }

    public virtual void UpdateState()
    {
    }

    public virtual void ExitState()
    {
    }

    /// <summary>
    /// Steers what the NPC controls along its path; false once the path is done. One that has not
    /// moved a metre in three seconds goes to Unstuck.
    /// </summary>
    protected bool Follow()
    {
        ShMovable movable = player.Controlled();
        if (!movable.svMovable.FollowPath())
        {
            return false;
        }
        if (Vector3.Distance(movable.GetPosition(), lastPosition) > 1f)
        {
            lastPosition = movable.GetPosition();
            lastMoved = Time.time;
        }
        else if (Time.time > lastMoved + 3f)
        {
            svPlayer.SetState(StateIndex.Unstuck);
        }
        return true;
    }
}
