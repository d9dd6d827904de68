/// <summary>
/// Light phase indices, which Intersection uses to index its per-color arrays.
/// </summary>
public static class LightColor
{
    public const int
       Red = 0, Yellow = 1, Green = 2;
}
