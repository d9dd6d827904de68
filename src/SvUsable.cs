/// <summary>
/// Server half of a usable; all behaviour is inherited.
/// </summary>
public class SvUsable : SvEquipable
{
}
