/// <summary>
/// Abstract client base for hitscan items; it adds no members to ClUsable.
/// </summary>
public abstract class ClHitscan : ClUsable
{

}
