/// <summary>
/// Server half of a hitscan; all behaviour is inherited.
/// </summary>
public class SvHitscan : SvUsable
{
}
