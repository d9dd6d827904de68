/// <summary>
/// Server counterpart of the light item; it adds nothing to SvEquipable.
/// </summary>
public class SvLight : SvEquipable
{
}
