/// <summary>
/// Server counterpart of an equipable item; it adds nothing to SvItem.
/// </summary>
public class SvEquipable : SvItem
{

}
