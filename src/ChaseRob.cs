/// <summary>
/// NPC behaviour state ChaseRob.
/// </summary>
public class ChaseRob : State
{
}
