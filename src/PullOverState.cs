/// <summary>
/// NPC behaviour state PullOverState.
/// </summary>
public class PullOverState : State
{
}
