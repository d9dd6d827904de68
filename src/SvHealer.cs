/// <summary>
/// Server counterpart of the healer hitscan item; it adds nothing to SvHitscan.
/// </summary>
public class SvHealer : SvHitscan
{
}
