/// <summary>
/// Server counterpart of the retainer hitscan item; it adds nothing to SvHitscan.
/// </summary>
public class SvRetainer : SvHitscan
{

}
