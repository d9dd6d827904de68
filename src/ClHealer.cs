/// <summary>
/// Client counterpart of the healer hitscan item; it adds nothing to ClHitscan.
/// </summary>
public class ClHealer : ClHitscan
{
}
