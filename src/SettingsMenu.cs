using System.Collections;

/// <summary>
/// The list of screen resolutions in both window modes.
/// </summary>
public class SettingsMenu : ListMenu
{
    public IEnumerator DelayedRefill()
    {
        yield return null;
        Refill();
    }
}
