/// <summary>
/// NPC behaviour state ArrestedState.
/// </summary>
public class ArrestedState : State
{
}
