/// <summary>
/// Four integer size constants: IDs and indexes are two, counts and values are four.
/// </summary>
public static class Sizes
{
    public const int IDSize = 2, IndexSize = 2, CountSize = 4, ValueSize = 4;
}
