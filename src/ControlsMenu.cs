/// <summary>
/// The list of key bindings.
/// </summary>
public class ControlsMenu : ListMenu
{
    public void RemapPanel(KeyInput keyInput)
    {
    }
}
