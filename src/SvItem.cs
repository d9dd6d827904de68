/// <summary>
/// Server half of an item; all behaviour is inherited.
/// </summary>
public class SvItem : SvEntity
{
}
