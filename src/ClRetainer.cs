/// <summary>
/// Client counterpart of the retainer hitscan item; it adds nothing to ClHitscan.
/// </summary>
public class ClRetainer : ClHitscan
{
}
