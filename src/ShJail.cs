/// <summary>
/// The jail building behind GameMan.jail.
/// </summary>
public class ShJail : ShEntity
{
    public SvJail svJail;
}
